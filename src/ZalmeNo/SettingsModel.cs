/*
 * A shared key-value store. Set stores the value first and then fires the event named by its key
 * with that value, so handlers already read the new value. SilentSet stores without firing any
 * event.
 */
using System.Collections.Concurrent;

namespace ZalmeNo
{
    public class SettingsModel
    {
        private readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>();

        public EventManager EventManager { get; } = new EventManager();

        public string GetString(string key, string defaultValue)
        {
            return Get(key, defaultValue);
        }

        public long GetLong(string key, long defaultValue)
        {
            return Get(key, defaultValue);
        }

        public bool GetBool(string key, bool defaultValue)
        {
            return Get(key, defaultValue);
        }

        public void Set(string key, object value)
        {
            SilentSet(key, value);
            EventManager.Invoke(key, value);
        }

        public void SilentSet(string key, object value)
        {
            _values[key] = value;
        }

        /// <summary>
        /// A missing key or a value of another type gives the default. A stored int 5 read through
        /// GetLong returns defaultValue, because a boxed int is not a long.
        /// </summary>
        private T Get<T>(string key, T defaultValue)
        {
            return _values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;
        }
    }
}
