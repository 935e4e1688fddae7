/*
 * One shared instance carrying a session token string.
 */
namespace ZalmeNo.Internal
{
    public class GameClient
    {
        public static GameClient Instance { get; } = new GameClient();

        public string Token { get; set; }
    }
}
