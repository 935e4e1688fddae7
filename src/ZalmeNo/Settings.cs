/*
 * Gives access to one shared SettingsModel. Invoke fires an event without storing a value.
 */
namespace ZalmeNo
{
    public static class Settings
    {
        public static SettingsModel Model { get; } = new SettingsModel();

        public static void Invoke(string name, object arg)
        {
            Model.EventManager.Invoke(name, arg);
        }
    }
}
