// Stand-in for the game: RimWorld's mod loading, settings files, keyed translations and log, as
// plainly as the mod's callers need them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using UnityEngine;

namespace Verse
{
    /// <summary>A mod folder the game loads; its keyed texts join the translations.</summary>
    public class ModContentPack
    {
        public readonly string RootDir;

        public ModContentPack(string rootDir)
        {
            RootDir = Path.GetFullPath(rootDir);
            // Reads only the English keyed XML files, not the game's active language. A key
            // repeated across files keeps the text read last.
            string keyed = Path.Combine(RootDir, "Languages", "English", "Keyed");
            if (Directory.Exists(keyed))
            {
                foreach (string file in Directory.GetFiles(keyed, "*.xml"))
                {
                    foreach (XElement element in XDocument.Load(file).Root.Elements())
                    {
                        Translator.keyed[element.Name.LocalName] = element.Value;
                    }
                }
            }
        }

        public string FolderName => Path.GetFileName(RootDir);
    }

    public abstract class Mod
    {
        private ModSettings modSettings;

        protected Mod(ModContentPack content)
        {
            Content = content;
        }

        public ModContentPack Content { get; }

        public virtual string SettingsCategory() => "";

        public virtual void DoSettingsWindowContents(Rect inRect)
        {
        }

        /// <summary>Makes the settings and reads their saved file when there is one.</summary>
        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings == null)
            {
                modSettings = new T();
                if (File.Exists(SettingsPath))
                {
                    Scribe.Load(SettingsPath, modSettings);
                }
            }

            return (T)modSettings;
        }

        public void WriteSettings()
        {
            if (modSettings != null)
            {
                Directory.CreateDirectory(GenFilePaths.ConfigFolderPath);
                Scribe.Save(SettingsPath, modSettings);
            }
        }

        public string SettingsPath => Path.Combine(GenFilePaths.ConfigFolderPath, $"Mod_{Content.FolderName}_{GetType().Name}.xml");
    }

    public abstract class ModSettings
    {
        public virtual void ExposeData()
        {
        }
    }

    public static class GenFilePaths
    {
        /// <summary>Settable here so that a host can point it at a folder of its own.</summary>
        public static string ConfigFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RimWorldStandIn", "Config");
    }

    public enum LoadSaveMode { Inactive, Saving, LoadingVars }

    public enum LookMode { Value }

    /// <summary>Writes and reads the exposed fields of one object as the children of an XML element.</summary>
    public static class Scribe
    {
        public static LoadSaveMode mode;
        internal static XElement node;

        public static void Save(string path, ModSettings settings)
        {
            XElement saved = node = new XElement("ModSettings");
            Run(LoadSaveMode.Saving, settings);
            new XDocument(new XElement("SettingsBlock", saved)).Save(path);
        }

        public static void Load(string path, ModSettings settings)
        {
            node = XDocument.Load(path).Root.Element("ModSettings") ?? new XElement("ModSettings");
            Run(LoadSaveMode.LoadingVars, settings);
        }

        private static void Run(LoadSaveMode newMode, ModSettings settings)
        {
            mode = newMode;
            try
            {
                settings.ExposeData();
            }
            finally
            {
                mode = LoadSaveMode.Inactive;
                node = null;
            }
        }

        internal static string Write<T>(T value) => Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>
        /// Loads only types that Convert.ChangeType handles, so an enum value fails to load here
        /// although the game's parser reads enums.
        /// </summary>
        internal static T Read<T>(string text) => (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
    }

    public static class Scribe_Values
    {
        public static void Look<T>(ref T value, string label, T defaultValue = default)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                if (!EqualityComparer<T>.Default.Equals(value, defaultValue))
                {
                    Scribe.node.Add(new XElement(label, Scribe.Write(value)));
                }
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement element = Scribe.node.Element(label);
                value = element == null ? defaultValue : Scribe.Read<T>(element.Value);
            }
        }
    }

    public static class Scribe_Collections
    {
        public static void Look<T>(ref List<T> list, string label, LookMode lookMode)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                XElement element = new XElement(label);
                if (list == null)
                {
                    element.SetAttributeValue("IsNull", "True");
                }
                else
                {
                    foreach (T item in list)
                    {
                        element.Add(new XElement("li", Scribe.Write(item)));
                    }
                }

                Scribe.node.Add(element);
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement element = Scribe.node.Element(label);
                if (element == null || element.Attribute("IsNull") != null)
                {
                    list = null;
                    return;
                }

                list = new List<T>();
                foreach (XElement item in element.Elements("li"))
                {
                    list.Add(Scribe.Read<T>(item.Value));
                }
            }
        }
    }

    public struct TaggedString
    {
        private readonly string text;

        public TaggedString(string text)
        {
            this.text = text;
        }

        public static implicit operator string(TaggedString s) => s.text;

        public static implicit operator TaggedString(string s) => new TaggedString(s);

        public override string ToString() => text;
    }

    public static class Translator
    {
        /// <summary>The game's own English texts that the mod asks for; loaded mods add theirs.</summary>
        internal static readonly Dictionary<string, string> keyed = new Dictionary<string, string>
        {
            ["Close"] = "Close"
        };

        /// <summary>A key with no text comes back as itself.</summary>
        public static TaggedString Translate(this string key) => keyed.TryGetValue(key, out string text) ? text : key;

        public static TaggedString Translate(this string key, params object[] args) => string.Format(CultureInfo.InvariantCulture, key.Translate(), args);
    }

    public static class GenText
    {
        public static bool NullOrEmpty(this string str) => string.IsNullOrEmpty(str);

        public static string CapitalizeFirst(this string str) => str.NullOrEmpty() ? str : char.ToUpperInvariant(str[0]) + str.Substring(1);
    }

    public static class Log
    {
        private static readonly HashSet<int> usedKeys = new HashSet<int>();

        /// <summary>
        /// All three methods write to standard error, where the game writes to its own log.
        /// </summary>
        public static void Message(string text) => Console.Error.WriteLine(text);

        public static void Warning(string text) => Console.Error.WriteLine("Warning: " + text);

        public static void Error(string text) => Console.Error.WriteLine("Error: " + text);

        public static void ErrorOnce(string text, int key)
        {
            if (usedKeys.Add(key))
            {
                Error(text);
            }
        }
    }
}
