/*
 * Kinds of server lists in Cfg.AvailableConnections; Game is the only one.
 */
namespace ZalmeNo
{
    public enum UrlType
    {
        Game
    }
}
