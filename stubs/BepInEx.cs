// Stand-in for the BepInEx mod loader: the plug-in attribute, the plug-in base class with its Logger and
// Config, a settings file of [section] and key = value lines, and a log source that prints to the console.
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }

        /// <summary>
        /// Version is dropped in this stub, while BepInEx keeps it on the attribute as its Version
        /// property.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected ManualLogSource Logger { get; }
        protected ConfigFile Config { get; }

        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// In this stub Value is a plain property, while in BepInEx setting it raises
        /// SettingChanged and may save the file.
        /// </summary>
        public T Value { get; set; }
    }

    public class ConfigFile
    {
        private readonly string path;

        public ConfigFile(string path)
        {
            this.path = path;
        }

        // Reads key from [section]; a missing key is written with its description and default.
        public ConfigEntry<string> Bind(string section, string key, string defaultValue, string description)
        {
            // This stub reads the file again on every Bind, while the BepInEx ConfigFile loads it
            // when constructed.
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            int at = lines.FindIndex(l => l.Trim() == "[" + section + "]");
            for (int i = at + 1; at >= 0 && i < lines.Count && !lines[i].TrimStart().StartsWith("["); i++)
            {
                string[] kv = lines[i].Split(new[] { '=' }, 2);
                if (kv.Length == 2 && kv[0].Trim() == key)
                    return new ConfigEntry<string> { Value = kv[1].Trim() };
            }
            string[] added = { "## " + description, "# Default value: " + defaultValue, key + " = " + defaultValue, "" };
            if (at < 0)
            {
                lines.Add("[" + section + "]");
                lines.AddRange(added);
            }
            else
                lines.InsertRange(at + 1, added);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
            return new ConfigEntry<string> { Value = defaultValue };
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName)
        {
            this.sourceName = sourceName;
        }

        public void LogInfo(object data) => Log("Info", data);
        public void LogError(object data) => Log("Error", data);

        private void Log(string level, object data)
        {
            Console.WriteLine("[{0,-7}:{1}] {2}", level, sourceName, data);
        }
    }
}
