// Stand-in for the mod loader's API (namespaces BepInEx, BepInEx.Logging, BepInEx.Configuration):
// written from the plug-in's calls. It gives a plug-in a console log named after it and a config
// file of "Key = Value" lines under <BepInExRootPath>/config/<guid>.cfg.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version)
        {
            GUID = guid;
            Name = name;
            Version = version;
        }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public static class Paths
    {
        // The loader's folder; the host's part sets it.
        public static string BepInExRootPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(Paths.BepInExRootPath, "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        private readonly string _source;

        public ManualLogSource(string source)
        {
            _source = source;
        }

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{_source}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigDefinition
    {
        public ConfigDefinition(string section, string key)
        {
            Section = section;
            Key = key;
        }

        public string Section { get; }
        public string Key { get; }
    }

    public sealed class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptable = null)
        {
            Description = description;
            Acceptable = acceptable;
        }

        public string Description { get; }
        public AcceptableValueBase Acceptable { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public sealed class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T _min;
        private readonly T _max;

        public AcceptableValueRange(T min, T max)
        {
            _min = min;
            _max = max;
        }

        public override object Clamp(object value)
        {
            var v = (T)value;
            return v.CompareTo(_min) < 0 ? _min : v.CompareTo(_max) > 0 ? _max : v;
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigDefinition definition, ConfigDescription description)
        {
            Definition = definition;
            Description = description;
        }

        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public abstract string Text { get; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private readonly ConfigFile _file;
        private T _value;

        internal ConfigEntry(ConfigFile file, ConfigDefinition definition, ConfigDescription description, T value)
            : base(definition, description)
        {
            _file = file;
            _value = Accept(value);
        }

        public T Value
        {
            get => _value;
            set
            {
                _value = Accept(value);
                // This setter saves on every set, even when the value does not change. BepInEx
                // instead returns early on an unchanged value, and otherwise raises SettingChanged
                // before saving.
                if (_file.SaveOnConfigSet) _file.Save();
            }
        }

        public override string Text => _value is bool b ? (b ? "true" : "false") : Convert.ToString(_value, CultureInfo.InvariantCulture);

        private T Accept(T value) => Description.Acceptable == null ? value : (T)Description.Acceptable.Clamp(value);
    }

    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<(string Section, string Key), string> _fromFile = new Dictionary<(string, string), string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line[1..^1].Trim();
                else if (!line.StartsWith("#") && equals > 0)
                    _fromFile[(section, line[..equals].Trim())] = line[(equals + 1)..].Trim();
            }
        }

        public bool SaveOnConfigSet { get; set; } = true;

        // The file's value wins where it parses; otherwise the default stays.
        public ConfigEntry<T> Bind<T>(ConfigDefinition definition, T defaultValue, ConfigDescription description)
        {
            T value = defaultValue;
            if (_fromFile.TryGetValue((definition.Section, definition.Key), out var text) && TryParse(text, out T parsed))
                value = parsed;
            // Binding the same section and key twice adds a second entry and a second line to the
            // file. BepInEx instead returns the entry already bound.
            var entry = new ConfigEntry<T>(this, definition, description, value);
            _entries.Add(entry);
            if (SaveOnConfigSet) Save();
            return entry;
        }

        public void Save()
        {
            var text = new StringBuilder();
            foreach (var section in _entries.GroupBy(e => e.Definition.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                text.Append('[').Append(section.Key).Append("]\n");
                // Only one description line is written for each setting. BepInEx's Save also
                // writes a file header and, for each setting, its type and default value.
                foreach (var entry in section)
                    text.Append("\n# ").Append(entry.Description.Description).Append('\n')
                        .Append(entry.Definition.Key).Append(" = ").Append(entry.Text).Append('\n');
                text.Append('\n');
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            File.WriteAllText(_path, text.ToString());
        }

        /// <summary>
        /// Only string, bool, int and enum values are read back, with enum names matched regardless
        /// of case. Any other type keeps its default, while BepInEx's converter also handles float,
        /// double and more.
        /// </summary>
        private static bool TryParse<T>(string text, out T value)
        {
            object parsed = null;
            if (typeof(T) == typeof(string)) parsed = text;
            else if (typeof(T) == typeof(bool) && bool.TryParse(text, out bool b)) parsed = b;
            else if (typeof(T) == typeof(int) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) parsed = i;
            else if (typeof(T).IsEnum)
            {
                string name = Enum.GetNames(typeof(T)).FirstOrDefault(n => n.Equals(text, StringComparison.OrdinalIgnoreCase));
                if (name != null) parsed = Enum.Parse(typeof(T), name);
            }
            value = parsed is T t ? t : default;
            return parsed != null;
        }
    }
}
