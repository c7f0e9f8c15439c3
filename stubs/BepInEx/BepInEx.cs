// Stand-in for the BepInEx loader's API (BepInEx.dll), not the loader: the plug-in attribute, the
// plug-in base class, its config file and its log. Written from the plug-in's calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        /// <summary>
        /// The version argument is dropped here; BepInEx's attribute keeps it in a Version
        /// property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; }
        public string GUID { get; }
        public string Name { get; }
    }

    public static class Paths
    {
        /// <summary>The loader's config folder, BepInEx/config under the game's folder.</summary>
        public static string ConfigPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
            Logger = new ManualLogSource(info.Name);
        }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }
    }
}

namespace BepInEx.Configuration
{
    public sealed class ConfigFile
    {
        readonly Dictionary<string, string> stored = new Dictionary<string, string>();
        readonly List<(string Section, string Key, string Description, ConfigEntry<string> Entry)> bound = new List<(string, string, string, ConfigEntry<string>)>();

        public ConfigFile(string path)
        {
            FilePath = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim(); int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0) stored[section + "/" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
        }

        public string FilePath { get; }

        /// <summary>The value is the file's where it holds the key, else the default.</summary>
        public ConfigEntry<string> Bind(string section, string key, string defaultValue, string description)
        {
            var entry = new ConfigEntry<string>(this, stored.TryGetValue(section + "/" + key, out string value) ? value : defaultValue);
            bound.Add((section, key, description, entry));
            return entry;
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllLines(FilePath, bound.GroupBy(b => b.Section).SelectMany(g =>
                new[] { "[" + g.Key + "]", "" }.Concat(g.SelectMany(b => new[] { "## " + b.Description, b.Key + " = " + b.Entry.Value, "" }))));
        }
    }

    public sealed class ConfigEntry<T>
    {
        internal ConfigEntry(ConfigFile file, T value) { ConfigFile = file; Value = value; }
        public ConfigFile ConfigFile { get; }
        /// <summary>
        /// Setting Value only changes this property here; in BepInEx a set value is written to the
        /// file while SaveOnConfigSet is on, as it is by default, but here only Save writes it.
        /// </summary>
        public T Value { get; set; }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource
    {
        readonly string source;
        public ManualLogSource(string sourceName) { source = sourceName; }
        public void LogWarning(object data) { Console.WriteLine("[Warning:" + source + "] " + data); }
    }
}
