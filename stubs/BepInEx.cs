// Stand-in for the loader BepInEx (BepInEx, BepInEx.Configuration, BepInEx.Bootstrap): the plug-in attributes,
// each plug-in's config file, and the chainloader that creates the plug-ins.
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
        public string Name { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public string DependencyGUID { get; }

        public BepInDependency(string DependencyGUID) => this.DependencyGUID = DependencyGUID;
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        /// <summary>BepInEx/config/GUID.cfg under the working folder.</summary>
        public ConfigFile Config { get; }

        protected BaseUnityPlugin() => Config = new ConfigFile(Path.Combine("BepInEx", "config", GetType().GetCustomAttribute<BepInPlugin>().GUID + ".cfg"));
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    public class ConfigFile
    {
        readonly Dictionary<string, string> fileValues = new Dictionary<string, string>();
        readonly List<(string section, string key, string description, object defaultValue, object value)> entries = new List<(string, string, string, object, object)>();

        public string ConfigFilePath { get; }

        /// <summary>Reads the "key = value" lines of the file, each under its "[section]", if the file is there.</summary>
        public ConfigFile(string path)
        {
            ConfigFilePath = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && equals > 0) fileValues[section + "." + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
            }
        }

        /// <summary>
        /// The entry holds the file's value when it has one that parses, else the default. The file is then
        /// written again with every entry bound so far.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (fileValues.TryGetValue(section + "." + key, out var text))
            {
                try { entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture); }
                catch (FormatException) { }
            }
            entries.Add((section, key, description, defaultValue, entry.Value));
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllLines(ConfigFilePath, entries.GroupBy(e => e.section).SelectMany(s => new[] { "[" + s.Key + "]", "" }
                .Concat(s.SelectMany(e => new[] { "## " + e.description, "# Default value: " + Text(e.defaultValue), e.key + " = " + Text(e.value), "" }))));
            return entry;
        }

        static string Text(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>The GUIDs of what is loaded; R2API, which stands in stubs/, always is.</summary>
        static readonly HashSet<string> loaded = new HashSet<string> { "com.bepis.r2api" };

        /// <summary>Creates each plug-in class of the assembly whose dependencies are loaded, on a game object of its own.</summary>
        public static void LoadPlugins(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes())
            {
                var plugin = type.GetCustomAttribute<BepInPlugin>();
                if (plugin == null || !type.GetCustomAttributes<BepInDependency>().All(d => loaded.Contains(d.DependencyGUID))) continue;
                loaded.Add(plugin.GUID);
                new GameObject(plugin.Name).AddComponent(type);
            }
        }
    }
}
