/*
 * Stand-in for System.IO.IsolatedStorage.IsolatedStorageSettings (Windows Phone): the app's
 * settings, kept in PHONE_ROOT/IsolatedStore/settings.json. Values are bool, string, number or
 * DateTime; read back as bool, string, double or DateTime.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        private const string DateFormat = "o";

        private static readonly object _lock = new object();
        private static IsolatedStorageSettings _applicationSettings;

        private readonly string _file;
        private readonly Dictionary<string, object> _values;

        private IsolatedStorageSettings(string file)
        {
            _file = file;
            _values = Load(file);
        }

        /// <summary>Loaded from the file once per process (until Reset).</summary>
        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                lock (_lock)
                {
                    if (_applicationSettings == null)
                    {
                        _applicationSettings = new IsolatedStorageSettings(
                            Path.Combine(PhoneStandIn.Device.Root, "IsolatedStore", "settings.json"));
                    }
                    return _applicationSettings;
                }
            }
        }

        /// <summary>Forgets the loaded settings, so the next use reads the file again (a new process).</summary>
        internal static void Reset()
        {
            lock (_lock)
            {
                _applicationSettings = null;
            }
        }

        public object this[string key]
        {
            get
            {
                lock (_values)
                {
                    return _values[key];
                }
            }
            set
            {
                lock (_values)
                {
                    _values[key] = value;
                }
            }
        }

        public bool Contains(string key)
        {
            lock (_values)
            {
                return _values.ContainsKey(key);
            }
        }

        public void Add(string key, object value)
        {
            lock (_values)
            {
                _values.Add(key, value);
            }
        }

        public bool Remove(string key)
        {
            lock (_values)
            {
                return _values.Remove(key);
            }
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object stored;
            lock (_values)
            {
                if (!_values.TryGetValue(key, out stored))
                {
                    value = default(T);
                    return false;
                }
            }
            if (stored is double && typeof(T) != typeof(object) && typeof(T) != typeof(double))
            {
                // A number read back from the file: given in the type asked for.
                Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                value = (T)(target.IsEnum
                    ? Enum.ToObject(target, Convert.ToInt64(stored, CultureInfo.InvariantCulture))
                    : Convert.ChangeType(stored, target, CultureInfo.InvariantCulture));
                return true;
            }
            value = (T)stored;
            return true;
        }

        public void Save()
        {
            Dictionary<string, object> values;
            lock (_values)
            {
                values = new Dictionary<string, object>(_values);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_file));
            using (var stream = new MemoryStream())
            {
                using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions
                {
                    Indented = true,
                    Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
                }))
                {
                    writer.WriteStartObject();
                    foreach (KeyValuePair<string, object> pair in values)
                    {
                        writer.WritePropertyName(pair.Key);
                        WriteValue(writer, pair.Key, pair.Value);
                    }
                    writer.WriteEndObject();
                }
                File.WriteAllBytes(_file, stream.ToArray());
            }
        }

        private static void WriteValue(Utf8JsonWriter writer, string key, object value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
            }
            else if (value is bool)
            {
                writer.WriteBooleanValue((bool)value);
            }
            else if (value is string)
            {
                writer.WriteStringValue((string)value);
            }
            else if (value is DateTime)
            {
                writer.WriteStringValue(((DateTime)value).ToString(DateFormat, CultureInfo.InvariantCulture));
            }
            else if (value is Enum || value is byte || value is sbyte || value is short || value is ushort ||
                value is int || value is uint || value is long)
            {
                writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            else if (value is ulong || value is float || value is double || value is decimal)
            {
                writer.WriteNumberValue(Convert.ToDouble(value, CultureInfo.InvariantCulture));
            }
            else
            {
                throw new NotSupportedException("Setting " + key + " has a value of type " + value.GetType() +
                    "; only bool, string, numbers and DateTime are kept.");
            }
        }

        private static Dictionary<string, object> Load(string file)
        {
            var values = new Dictionary<string, object>();
            if (!File.Exists(file))
            {
                return values;
            }
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllBytes(file)))
            {
                foreach (JsonProperty property in document.RootElement.EnumerateObject())
                {
                    values[property.Name] = ReadValue(property.Value);
                }
            }
            return values;
        }

        private static object ReadValue(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                case JsonValueKind.Number:
                    return element.GetDouble();
                case JsonValueKind.String:
                    string text = element.GetString();
                    DateTime date;
                    if (DateTime.TryParseExact(text, DateFormat, CultureInfo.InvariantCulture,
                        DateTimeStyles.RoundtripKind, out date))
                    {
                        return date;
                    }
                    return text;
                default:
                    return null;
            }
        }
    }
}
