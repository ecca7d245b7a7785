// Stand-in for BepInEx, the plug-in loader that hosts the plug-ins: the attributes, the plug-in base
// class and its .cfg settings file, with only the members that the project calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }

        /// <summary>
        /// Name and Version are dropped in this stub, while BepInEx keeps all three on the
        /// attribute.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        /// <summary>
        /// Both arguments are ignored in this stub, while BepInEx uses them to order loading and to
        /// skip a plug-in whose hard dependency is missing.
        /// </summary>
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }
    }

    public static class Paths
    {
        /// <summary>The folder of the .cfg files; tests point it at a temporary folder.</summary>
        public static string ConfigPath = Path.Combine("BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string m_path;
        private readonly Dictionary<string, string> m_read = new Dictionary<string, string>();
        private readonly List<(string section, string key, string description, Func<string> value)> m_entries = new();

        public ConfigFile(string path)
        {
            m_path = path;
            string section = "";
            foreach (string line in File.Exists(path) ? File.ReadAllLines(path) : new string[0])
            {
                string t = line.Trim();
                if (t.StartsWith("[") && t.EndsWith("]")) section = t.Substring(1, t.Length - 2);
                else if (!t.StartsWith("#") && t.Contains('=')) m_read[section + "." + t.Split('=')[0].Trim()] = t.Substring(t.IndexOf('=') + 1).Trim();
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            T value = m_read.TryGetValue(section + "." + key, out string text) ? Parse<T>(text) : defaultValue;
            var entry = new ConfigEntry<T>(this, value);
            m_entries.Add((section, key, description, () => Convert.ToString(entry.Value, CultureInfo.InvariantCulture)));
            Save();
            return entry;
        }

        private static T Parse<T>(string text)
        {
            return typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text, true) : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
        }

        internal void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(m_path)));
            var lines = new List<string>();
            foreach (var section in m_entries.GroupBy(e => e.section))
            {
                lines.Add("[" + section.Key + "]");
                foreach (var e in section) lines.AddRange(new[] { "", "## " + e.description, e.key + " = " + e.value(), "" });
            }
            File.WriteAllLines(m_path, lines);
        }
    }

    public class ConfigEntry<T>
    {
        private readonly ConfigFile m_file;
        private T m_value;

        internal ConfigEntry(ConfigFile file, T value)
        {
            m_file = file;
            m_value = value;
        }

        /// <summary>Setting a different value writes the .cfg file again.</summary>
        public T Value
        {
            get => m_value;
            set
            {
                // This stub neither clamps the value to an acceptable range nor raises
                // SettingChanged, both of which BepInEx does before saving.
                if (EqualityComparer<T>.Default.Equals(m_value, value)) return;
                m_value = value;
                m_file.Save();
            }
        }
    }
}
