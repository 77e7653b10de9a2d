// Stand-in for the Xam.Plugins.Settings package: the app's key-value settings, kept in the JSON
// file $SYDAVEX_DATA_DIR/settings.json (default ~/.sydavex-device) and written on every change,
// so a setting outlives a restart of the app.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Plugin.Settings.Abstractions;

namespace Plugin.Settings.Abstractions
{
    /// <summary>
    /// This stub's ISettings has only these two members; the package's interface also has Remove.
    /// </summary>
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue);

        bool AddOrUpdateValue<T>(string key, T value);
    }
}

namespace Plugin.Settings
{
    public static class CrossSettings
    {
        private static readonly Lazy<ISettings> _current = new Lazy<ISettings>(() => new FileSettings());

        public static ISettings Current => _current.Value;
    }

    internal class FileSettings : ISettings
    {
        private readonly string _path;
        private readonly Dictionary<string, JsonElement> _values;

        public FileSettings()
        {
            var dir = Environment.GetEnvironmentVariable("SYDAVEX_DATA_DIR");
            if (string.IsNullOrEmpty(dir))
            {
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".sydavex-device");
            }
            _path = Path.Combine(dir, "settings.json");
            _values = File.Exists(_path)
                ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(_path))
                : new Dictionary<string, JsonElement>();
        }

        public T GetValueOrDefault<T>(string key, T defaultValue)
        {
            lock (_values)
            {
                return _values.TryGetValue(key, out var value) ? value.Deserialize<T>() : defaultValue;
            }
        }

        /// <summary>True when the stored value changed.</summary>
        public bool AddOrUpdateValue<T>(string key, T value)
        {
            lock (_values)
            {
                // Any value is stored here as its JSON, whereas the package accepts only simple
                // types such as strings, numbers, booleans, DateTime and Guid, and throws for
                // others.
                var element = JsonSerializer.SerializeToElement(value);
                if (_values.TryGetValue(key, out var old) && old.GetRawText() == element.GetRawText())
                {
                    return false;
                }
                _values[key] = element;
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllText(_path, JsonSerializer.Serialize(_values));
                return true;
            }
        }
    }
}
