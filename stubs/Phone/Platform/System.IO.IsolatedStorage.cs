/*
 * Stand-in for System.IO.IsolatedStorage.IsolatedStorageSettings (Windows Phone): the app's
 * settings, kept as JSON in PHONE_ROOT/IsolatedStore/settings.json.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private static IsolatedStorageSettings _applicationSettings;

        private readonly string _file = Path.Combine(PhoneStandIn.Device.Folder("IsolatedStore"), "settings.json");
        private readonly Dictionary<string, object> _values;

        private IsolatedStorageSettings()
        {
            _values = !File.Exists(_file) ? new Dictionary<string, object>()
                : JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(_file)).ToDictionary(p => p.Key, p => (object)p.Value);
        }

        /// <summary>Read from the file on first use.</summary>
        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return _applicationSettings ?? (_applicationSettings = new IsolatedStorageSettings()); }
        }

        public object this[string key]
        {
            get { return _values[key]; }
            set { _values[key] = value; }
        }

        /// <summary>A value read back from the file is given in the type asked for.</summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            object stored;
            bool found = _values.TryGetValue(key, out stored);
            value = !found ? default(T) : stored is JsonElement ? ((JsonElement)stored).Deserialize<T>() : (T)stored;
            return found;
        }

        public void Save()
        {
            File.WriteAllText(_file, JsonSerializer.Serialize(_values));
        }
    }
}
