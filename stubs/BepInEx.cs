// Stand-in for the BepInEx IL2CPP plugin loader; the config is BepInEx/config/<GUID>.cfg in the program's folder.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    public class BepInPlugin(string GUID, string Name, string Version) : Attribute { public readonly string GUID = GUID, Name = Name; }
}

namespace BepInEx.Logging
{
    public class ManualLogSource(string source) { public void LogInfo(object data) => Console.WriteLine($"[Info   :{source}] {data}"); }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T> { public T Value { get; set; } }

    public class ConfigFile(string path)
    {
        readonly string[][] lines = File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Split('=', 2)).ToArray() : [];

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            // Bind ignores the section and description and never writes the file, unlike BepInEx,
            // which keys entries by section and saves defaults to the config.
            var line = lines.LastOrDefault(l => l.Length == 2 && l[0].Trim() == key);
            return new() { Value = line == null ? defaultValue : (T)Convert.ChangeType(line[1].Trim(), typeof(T)) };
        }
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        public ManualLogSource Log;
        public ConfigFile Config;

        protected BasePlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Log = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine(AppContext.BaseDirectory, "BepInEx", "config", info.GUID + ".cfg"));
        }

        public abstract void Load();
    }
}
