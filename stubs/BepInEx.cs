// Stand-in for BepInEx, the mod loader, which no registry serves: plugin attributes, logging, and the
// config file, read and written in BepInEx's format under BepInEx/config in the working folder.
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
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID) { }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"), true);
        }

        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _name;

        public ManualLogSource(string sourceName) { _name = sourceName; }
        public void LogInfo(object data) => Console.WriteLine($"[Info   :{_name}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string _path;
        // "Section\nKey" to the value as written; entries read but not bound are written back as read.
        private readonly Dictionary<string, string> _saved = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string configPath, bool saveOnInit)
        {
            _path = configPath;
            string section = "";
            foreach (string line in File.Exists(configPath) ? File.ReadAllLines(configPath) : new string[0])
            {
                int eq = line.IndexOf('=');
                if (line.StartsWith("[")) { section = line.Trim('[', ']'); }
                else if (!line.StartsWith("#") && eq > 0) { _saved[section + "\n" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim(); }
            }
            if (saveOnInit) { Save(); }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            ConfigEntryBase entry = _entries.FirstOrDefault(e => e.Name == section + "\n" + key);
            if (entry == null)
            {
                entry = new ConfigEntry<T>(defaultValue) { File = this, Name = section + "\n" + key, Description = configDescription ?? new ConfigDescription("") };
                _entries.Add(entry);
                if (_saved.TryGetValue(entry.Name, out string text)) { entry.SetSerializedValue(text); }
                Save();
            }
            return (ConfigEntry<T>)entry;
        }

        public void Save()
        {
            foreach (ConfigEntryBase e in _entries) { _saved[e.Name] = e.GetSerializedValue(); }
            var text = new StringBuilder();
            string section = null;
            foreach (var pair in _saved.OrderBy(p => p.Key, StringComparer.Ordinal))
            {
                string[] name = pair.Key.Split('\n');
                if (name[0] != section) { text.Append($"[{section = name[0]}]\n\n"); }
                ConfigEntryBase e = _entries.FirstOrDefault(x => x.Name == pair.Key);
                text.Append(e == null ? "" : "## " + e.Description.Description + "\n").Append($"{name[1]} = {pair.Value}\n\n");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            File.WriteAllText(_path, text.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        internal ConfigFile File;
        internal string Name;
        public ConfigDescription Description { get; internal set; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue()
        {
            object value = BoxedValue;
            if (value is bool b) { return b ? "true" : "false"; }
            return value is IFormattable f ? f.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
        }

        public void SetSerializedValue(string value)
        {
            Type type = BoxedValue.GetType();
            if (type == typeof(KeyboardShortcut)) { BoxedValue = KeyboardShortcut.Deserialize(value); }
            else if (type.IsEnum) { BoxedValue = Enum.Parse(type, value); }
            else { BoxedValue = Convert.ChangeType(value, type, CultureInfo.InvariantCulture); }
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        internal ConfigEntry(T defaultValue) { _value = defaultValue; }

        public event EventHandler SettingChanged;

        public T Value
        {
            get => _value;
            set
            {
                if (Description.AcceptableValues != null) { value = (T)Description.AcceptableValues.Clamp(value); }
                if (Equals(value, _value)) { return; }
                _value = value;
                File.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags ?? new object[0];
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        private readonly T _min, _max;

        public AcceptableValueRange(T minValue, T maxValue) { _min = minValue; _max = maxValue; }

        public override object Clamp(object value) => _min.CompareTo(value) > 0 ? _min : _max.CompareTo(value) < 0 ? _max : value;
    }

    public struct KeyboardShortcut
    {
        // The main key, then the modifiers.
        private readonly KeyCode[] _keys;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) { _keys = new[] { mainKey }.Concat(modifiers).ToArray(); }

        public bool IsDown() => Input.GetKeyDown(_keys[0]) && _keys.Skip(1).All(Input.GetKey);

        public override string ToString() => string.Join(" + ", _keys);

        public static KeyboardShortcut Deserialize(string str)
        {
            KeyCode[] keys = str.Split('+').Select(k => (KeyCode)Enum.Parse(typeof(KeyCode), k.Trim())).ToArray();
            return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }
    }
}
