// Stand-in for the plug-in loader (BepInEx): the plug-in's base class, its log and its settings
// file, with only what the plug-in, the Jötunn stand-in and the start call.
using BepInEx.Configuration;
using BepInEx.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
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

    /// <summary>The stand-in loads every plug-in it is given, so the dependency is only declared.</summary>
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID)
        {
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>The log and the settings file are named after the plug-in's attribute, as the loader does.</summary>
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        readonly string sourceName;

        public ManualLogSource(string sourceName) => this.sourceName = sourceName;

        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
        public void LogError(object data) => Log("Error", data);
        void Log(string level, object data) => Console.WriteLine($"[{level}: {sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// The settings file: values are read from it when bound, and it is written again with every
    /// bound entry whenever one is bound or changes.
    /// </summary>
    public class ConfigFile
    {
        readonly string path;
        readonly Dictionary<(string, string), string> saved = new Dictionary<(string, string), string>();
        readonly List<ConfigEntryBase> entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            this.path = path;
            if (!File.Exists(path)) return;
            var section = "";
            foreach (var line in File.ReadAllLines(path).Select(line => line.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.IndexOf('=') is var equals && equals > 0)
                    saved[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
            }
        }

        public event EventHandler SettingChanged;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T>(this, section, key, defaultValue, configDescription);
            entries.Add(entry);
            if (saved.TryGetValue((section, key), out var text))
                entry.Assign(text);
            Save();
            return entry;
        }

        /// <summary>The entry bound under this key in any section, or null.</summary>
        public ConfigEntryBase Find(string key) => entries.Find(entry => entry.Key == key);

        internal void OnSettingChanged() => SettingChanged?.Invoke(this, EventArgs.Empty);

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            File.WriteAllLines(path, entries.GroupBy(entry => entry.Section).SelectMany(section =>
                new[] { $"[{section.Key}]", "" }.Concat(section.SelectMany(entry =>
                    new[] { "## " + entry.Description.Description, $"{entry.Key} = {entry.GetSerializedValue()}", "" }))));
        }
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, string section, string key, ConfigDescription description)
        {
            ConfigFile = configFile;
            Section = section;
            Key = key;
            Description = description;
        }

        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public ConfigDescription Description { get; }

        public abstract string GetSerializedValue();

        /// <summary>Sets the value from text, as a typed command gives it.</summary>
        public void SetSerializedValue(string text)
        {
            if (Assign(text))
                ConfigFile.OnSettingChanged();
        }

        /// <summary>Stores the text's value, held to the range, and saves the file; true when the value changed.</summary>
        internal abstract bool Assign(string text);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T value;

        internal ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, ConfigDescription description)
            : base(configFile, section, key, description) => value = Clamp(defaultValue);

        public T Value
        {
            get => value;
            set
            {
                if (Assign(value))
                    ConfigFile.OnSettingChanged();
            }
        }

        public override string GetSerializedValue() => Convert.ToString(value, CultureInfo.InvariantCulture);

        internal override bool Assign(string text) => Assign((T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));

        bool Assign(T newValue)
        {
            newValue = Clamp(newValue);
            if (EqualityComparer<T>.Default.Equals(value, newValue)) return false;
            value = newValue;
            ConfigFile.Save();
            return true;
        }

        T Clamp(T newValue) => Description.AcceptableValues != null ? (T)Description.AcceptableValues.Clamp(newValue) : newValue;
    }

    public class ConfigDescription
    {
        /// <summary>The tags are for other plug-ins, such as the configuration manager; the stand-in keeps none.</summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        readonly T min, max;

        public AcceptableValueRange(T minValue, T maxValue)
        {
            min = minValue;
            max = maxValue;
        }

        public override object Clamp(object value) => min.CompareTo(value) > 0 ? min : max.CompareTo(value) < 0 ? max : value;
    }
}
