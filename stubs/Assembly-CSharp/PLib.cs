// Working replacement of the parts of PLib (Peter Han's mod library, not served by NuGet) the mod uses:
// library init, options registration and reading the options file with Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace PeterHan.PLib.Core
{
    public static class PUtil
    {
        public static bool initialized;

        public static void InitLibrary(bool logVersion = true)
        {
            initialized = true;
            if (logVersion) global::Debug.Log("[PLib] Mod library initialized");
        }
    }
}

namespace PeterHan.PLib.Options
{
    public sealed class POptions
    {
        /// <summary>The options types registered by each mod.</summary>
        public static readonly Dictionary<Type, KMod.UserMod2> registered = new Dictionary<Type, KMod.UserMod2>();

        /// <summary>
        /// Only records which mod owns the options type; PLib also adds an options button for it on
        /// the mods screen.
        /// </summary>
        public void RegisterOptions(KMod.UserMod2 mod, Type optionsType) { registered[optionsType] = mod; }

        /// <summary>Reads the options file from the folder of T's mod; null when it is absent or not valid JSON.</summary>
        public static T ReadSettings<T>() where T : class
        {
            ConfigFileAttribute file = typeof(T).GetCustomAttribute<ConfigFileAttribute>();
            // UseSharedConfigLocation is ignored and the file is always sought beside the
            // assembly, whereas PLib reads from a shared config folder when it is set.
            string path = Path.Combine(Path.GetDirectoryName(typeof(T).Assembly.Location), file != null ? file.ConfigFileName : "config.json");
            try
            {
                return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ConfigFileAttribute : Attribute
    {
        public string ConfigFileName;
        public bool IndentOutput, UseSharedConfigLocation;

        public ConfigFileAttribute(string ConfigFileName = "config.json", bool IndentOutput = false, bool SharedConfigLocation = false)
        {
            this.ConfigFileName = ConfigFileName;
            this.IndentOutput = IndentOutput;
            UseSharedConfigLocation = SharedConfigLocation;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModInfoAttribute : Attribute
    {
        public string URL, Title;
        public ModInfoAttribute(string url, string title = null) { URL = url; Title = title; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class RestartRequiredAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class OptionAttribute : Attribute
    {
        public string Title, Tooltip, Category;
        public OptionAttribute(string title, string tooltip = null, string category = null) { Title = title; Tooltip = tooltip; Category = category; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class LimitAttribute : Attribute
    {
        public double Minimum, Maximum;
        public LimitAttribute(double min, double max) { Minimum = min; Maximum = max; }
    }
}
