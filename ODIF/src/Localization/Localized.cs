/*
 * Keeps localized text in one static three-level table: culture, then a store name taken from
 * Store.ToString(), then the source string mapped to its translation. Add registers entries
 * without overwriting any, and Retreive looks them up and falls back to the source string. The
 * file methods write and read one JSON .lang file per culture under the data directory's
 * localization folder. Overloads without a Store use the calling method's class as the store.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;

namespace ODIF.Localization
{
    public static class LocalizedStrings
    {
        static LanguageStore languageStore = new LanguageStore();

        
        /// <summary>
        /// Returns the live table itself, so changes made through it affect later lookups and
        /// saves.
        /// </summary>
        public static Dictionary<CultureInfo, Dictionary<string, Dictionary<string, string>>> dictionary { get { 
            return languageStore.LocalizedStrings;
        } }

        /// <summary>
        /// The first value added for a culture, store and string wins; later calls with the same
        /// keys are ignored, and a null string adds nothing. A Type passed as Store is keyed by its
        /// full name.
        /// </summary>
        public static void Add(CultureInfo Culture, Object Store, string String, string LocalizedValue)
        {
            if (String == null) return;
            if (!languageStore.LocalizedStrings.ContainsKey(Culture))
                languageStore.LocalizedStrings.Add(Culture, new Dictionary<string, Dictionary<string, string>>());
            if (!languageStore.LocalizedStrings[Culture].ContainsKey(Store.ToString()))
                languageStore.LocalizedStrings[Culture].Add(Store.ToString(), new Dictionary<string, string>());
            if (!languageStore.LocalizedStrings[Culture][Store.ToString()].ContainsKey(String))
                languageStore.LocalizedStrings[Culture][Store.ToString()].Add(String, LocalizedValue);
        }

        public static void Add(CultureInfo Culture, string String, string LocalizedValue)
        {
            // StackFrame(1) is the method that called this overload, so that caller's class
            // becomes the store. Each overload takes the frame itself, because delegating first
            // would make this class the caller.
            Add(Culture, new StackFrame(1).GetMethod().DeclaringType, String, LocalizedValue);
        }

        public static void Add(CultureInfo Culture, Object Store, string String)
        {
            // Registers the string as its own translation.
            Add(Culture, Store, String, String);
        }

        public static void Add(string Culture, string String, string LocalizedValue)
        {
            // GetCultureInfo parses the culture name and throws for an unknown name.
            Add(CultureInfo.GetCultureInfo(Culture), new StackFrame(1).GetMethod().DeclaringType, String, LocalizedValue);
        }

        public static void Add(string Culture, string String)
        {
            Add(CultureInfo.GetCultureInfo(Culture), new StackFrame(1).GetMethod().DeclaringType, String, String);
        }

        public static void Add(string String)
        {
            Add(CultureInfo.CurrentUICulture, new StackFrame(1).GetMethod().DeclaringType, String);
        }

        public static string Retreive(CultureInfo Culture, Object Store, string String) {
            //If no string, return nothing
            if (String == null) return null;
            //If any layer of the dictionary is missing just return the string we're asked for
            if (!languageStore.LocalizedStrings.ContainsKey(Culture)) return String;
            if (!languageStore.LocalizedStrings[Culture].ContainsKey(Store.ToString())) return String;
            if (!languageStore.LocalizedStrings[Culture][Store.ToString()].ContainsKey(String)) return String;

            return languageStore.LocalizedStrings[Culture][Store.ToString()][String];
        }

        public static string Retreive(Object Store, string String)
        {
            return Retreive(CultureInfo.CurrentUICulture, Store, String);
        }

        public static string Retreive(string String)
        {
            // As with Add, the caller's class is the store, so a string added from one class is
            // not found when it is retrieved from another.
            return Retreive(new StackFrame(1).GetMethod().DeclaringType, String);
        }

        public static void saveLanguageFiles() {
            var loc = Path.Combine(Global.DataDirectory, "localization");
            if (!Directory.Exists(loc)) Directory.CreateDirectory(loc);
            foreach (KeyValuePair<CultureInfo,Dictionary<string,Dictionary<string,string>>> kvp in languageStore.LocalizedStrings) {
                // Each culture's file is named from its ToString text, for example en-US.lang.
                File.WriteAllText(Path.Combine(loc, kvp.Key.ToString() + ".lang"), languageToFile(kvp.Key));
            }
        }
        public static void loadLanguageFiles() { 
            var loc = Path.Combine(Global.DataDirectory, "localization");
            if (!Directory.Exists(loc)) Directory.CreateDirectory(loc);
            foreach (var t in Directory.GetFiles(loc, "*.lang", SearchOption.AllDirectories)) {
                // The file name without its extension must be a valid culture name, and files in
                // subfolders are read too.
                var culture = new CultureInfo(Path.GetFileNameWithoutExtension(t));
                if (!languageStore.LocalizedStrings.ContainsKey(culture)) languageStore.LocalizedStrings.Add(culture, new Dictionary<string, Dictionary<string, string>>());
                // Merges the file into that culture's entry. Because Add never overwrites, loading
                // before the Add calls lets file translations take precedence over defaults
                // registered in code.
                JsonConvert.PopulateObject(File.ReadAllText(t), languageStore.LocalizedStrings[culture]);
            }
        }
        private static string languageToFile(CultureInfo Culture) {
            // The named setting switches between indented and compact JSON.
            Newtonsoft.Json.Formatting format = Global.Settings.getSetting("Advanced settings", "Format settings files for readibility") ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None;
            return JsonConvert.SerializeObject(languageStore.LocalizedStrings[Culture], format);
        }
    }
    internal class LanguageStore
    {
        public Dictionary<CultureInfo, 
            Dictionary<string, //Stores
                            Dictionary<string,//Strings
                                        string>>> LocalizedStrings = new Dictionary<CultureInfo, Dictionary<string, Dictionary<string, string>>>();
    }

}
