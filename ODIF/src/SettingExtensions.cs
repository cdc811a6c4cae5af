/*
 * Reads and writes a SettingGroup tree as JSON under the settings folder of Global.DataDirectory,
 * and walks that tree by name paths. Saving and both loads each build an
 * IgnorableSerializerContractResolver with the same ignore list, so the ignored properties never
 * reach or come from the file. Loading populates the group already in memory instead of replacing
 * it. The path helpers treat each string as a child-group name and the last as the target,
 * throwing "Bad Path" at the first step with no match.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace ODIF
{
    public static class SettingExtensions
    {
        public static void saveSettings(this SettingGroup settingGroup, string fileName = "")
        {
			//Serialize to JSon
			IgnorableSerializerContractResolver resolver = new IgnorableSerializerContractResolver();
			// These eleven names are dropped by the resolver, and both load methods repeat the
			// list, so a property meant to stay out of the file has to be added in all three
			// places.
			resolver.Ignore(typeof(SettingGroup), "visible");
			resolver.Ignore(typeof(SettingGroup), "description");
			resolver.Ignore(typeof(SettingGroup), "fullname");
			resolver.Ignore(typeof(Setting), "visible");
			resolver.Ignore(typeof(Setting), "enabled");
			resolver.Ignore(typeof(Setting), "descriptionVisibility");
			resolver.Ignore(typeof(Setting), "configuration");
			resolver.Ignore(typeof(Setting), "settingType");
			resolver.Ignore(typeof(Setting), "settingControl");
			resolver.Ignore(typeof(Setting), "description");
			resolver.Ignore(typeof(Setting), "restartRequired");
			var jSerializeSettings = new Newtonsoft.Json.JsonSerializerSettings
			{
				ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
				ContractResolver = resolver,
				ReferenceResolverProvider = () => new ODIFReferenceResolver()
			};

            // A blank or whitespace-only fileName falls back to fullname, so the file becomes
            // settings/<fullname>.json.
            var path = fileName; // This is a file path

            ////make sure there is a path here
            ////default name
            if (String.IsNullOrWhiteSpace(path))
            {
                //use the ODIF_ID
                path = settingGroup.fullname;
            }
            try
            {
                //create dir if none and save file
                if (!Directory.Exists(System.IO.Path.Combine(Global.DataDirectory, "settings")))
					Directory.CreateDirectory(System.IO.Path.Combine(Global.DataDirectory, "settings"));
				// The indent choice is read from Global.Settings, and the dynamic cast lets its
				// object value act as a bool; if that path is missing, getSettingObject throws and
				// the catch below logs it, so no file is written.
				Newtonsoft.Json.Formatting formatFile = (dynamic)Global.Settings.getSetting("Advanced settings", "Format settings files for readibility")
						? Formatting.Indented : Formatting.None;
				File.WriteAllText(System.IO.Path.Combine(Global.DataDirectory, "settings", path + ".json"), JsonConvert.SerializeObject(settingGroup, formatFile, jSerializeSettings));
            }
            catch (Exception e)
            {
                // Failures anywhere in creating the folder or writing the file are logged against
                // the group and not rethrown.
                ErrorHandling.LogError(settingGroup, e);
            }
        }

        /// <summary>
        /// PopulateObject writes into the existing group rather than building a new one, so
        /// anything the file lacks keeps its current value.
        /// </summary>
        public static void loadSettings(this SettingGroup settingGroup, string fileName = "")
        {
			IgnorableSerializerContractResolver resolver = new IgnorableSerializerContractResolver();
			resolver.Ignore(typeof(SettingGroup), "visible");
			resolver.Ignore(typeof(SettingGroup), "description");
			resolver.Ignore(typeof(SettingGroup), "fullname");
			resolver.Ignore(typeof(Setting), "visible");
			resolver.Ignore(typeof(Setting), "enabled");
			resolver.Ignore(typeof(Setting), "descriptionVisibility");
			resolver.Ignore(typeof(Setting), "configuration");
			resolver.Ignore(typeof(Setting), "settingType");
			resolver.Ignore(typeof(Setting), "settingControl");
			resolver.Ignore(typeof(Setting), "description");
			resolver.Ignore(typeof(Setting), "restartRequired");

            var path = fileName; // This is a file path

            ////make sure there is a path here
            ////default name
            if (String.IsNullOrWhiteSpace(path))
            {
                //use the ODIF_ID
                path = settingGroup.fullname;
            }
            // A missing file or bad JSON is swallowed by the empty catch, which leaves the group
            // unchanged.
            try
            {
                //create dir if none
                if (!Directory.Exists(System.IO.Path.Combine(Global.DataDirectory, "settings")))
					Directory.CreateDirectory(System.IO.Path.Combine(Global.DataDirectory, "settings"));
				var jSerializeSettings = new Newtonsoft.Json.JsonSerializerSettings
				{
					ObjectCreationHandling = ObjectCreationHandling.Auto,
					ContractResolver = resolver,
					ReferenceResolverProvider = () => new ODIFReferenceResolver()
				};
				// The converter is given the resolver that the initializer just set on these
				// settings.
				jSerializeSettings.Converters.Add(new KeyedIListMergeConverter(jSerializeSettings.ContractResolver));
				JsonConvert.PopulateObject(File.ReadAllText(System.IO.Path.Combine(Global.DataDirectory, "settings", path + ".json")), settingGroup, jSerializeSettings);
            }
            catch
            { }
        }

        /// <summary>
        /// Applies the same overlay as loadSettings to a JSON string, with no file access; unlike
        /// loadSettings, it logs a parse failure.
        /// </summary>
        public static void loadSettingsFromString(this SettingGroup settingGroup, string data)
        {
			IgnorableSerializerContractResolver resolver = new IgnorableSerializerContractResolver();
			resolver.Ignore(typeof(SettingGroup), "visible");
			resolver.Ignore(typeof(SettingGroup), "description");
			resolver.Ignore(typeof(SettingGroup), "fullname");
			resolver.Ignore(typeof(Setting), "visible");
			resolver.Ignore(typeof(Setting), "enabled");
			resolver.Ignore(typeof(Setting), "descriptionVisibility");
			resolver.Ignore(typeof(Setting), "configuration");
			resolver.Ignore(typeof(Setting), "settingType");
			resolver.Ignore(typeof(Setting), "settingControl");
			resolver.Ignore(typeof(Setting), "description");
			resolver.Ignore(typeof(Setting), "restartRequired");
			try
            {
				var jSerializeSettings = new Newtonsoft.Json.JsonSerializerSettings
				{
					ObjectCreationHandling = ObjectCreationHandling.Auto,
					ContractResolver = resolver,
					ReferenceResolverProvider = () => new ODIFReferenceResolver()
				};
				jSerializeSettings.Converters.Add(new KeyedIListMergeConverter(jSerializeSettings.ContractResolver));
				JsonConvert.PopulateObject(data, settingGroup, jSerializeSettings);
			}
            catch (Exception e)
            {
                ErrorHandling.LogError(settingGroup, e);
            }
        }

        /// <summary>
        /// Returns the deepest level of visible subgroups, with this group at depth. For root, then
        /// visible A, then visible B, the result is 2, or 1 if B is hidden, since a hidden group's
        /// whole subtree is skipped; a null or empty groups list returns depth.
        /// </summary>
        public static int getDepth(this SettingGroup group, int depth = 0)
        {
            if (group.groups == null)
                return depth;
            if (group.groups.Count == 0)
                return depth;
            int highestDepth = depth;
            foreach (var g in group.groups)
            {
                if (g.visible)
                {
                    int newDepth = g.getDepth(depth + 1);
                    if (newDepth > highestDepth)
                        highestDepth = newDepth;
                }
            }

            return highestDepth;
        }

        /// <summary>
        /// Logs an error when name is null and returns true whatever the check found.
        /// </summary>
        public static bool isValid(this Setting setting)
        {
            if (setting.name == null)
                ErrorHandling.LogError(setting, new Exception("Setting name is empty"));
            if (setting.name == null)
                ErrorHandling.LogError(setting, new Exception("Setting name is empty"));
            return true;
        }

        // Extensions to SettingGroup
        public static dynamic getSetting(this SettingGroup group, params string[] settingPath)
        {
            Setting setting = group.getSettingObject(settingPath);
            // Convert.ToInt32 narrows Integer settings, so a value loaded from JSON as a 64-bit 5
            // comes back as int 5; all other types are returned as stored.
            if (setting.settingType == SettingType.Integer)
                return Convert.ToInt32(setting.settingValue);
            else
                return setting.settingValue;
        }

        /// <summary>
        /// Each part before the last picks a child group by name, and the last picks a setting in
        /// the group reached; when names repeat, the first match wins.
        /// </summary>
        public static Setting getSettingObject(this SettingGroup group, params string[] settingPath)
        {
            SettingGroup currentGroup = group;
            foreach (var pathPart in settingPath)
            {
                if (pathPart == settingPath.Last())
                {
                    Setting path = currentGroup.settings.FirstOrDefault((s) => s.name == pathPart);
                    if (path == null)
                        throw new Exception("Bad Path");
                    else return path;
                }
                currentGroup = currentGroup.groups.FirstOrDefault((g) => g.name == pathPart);
                if (currentGroup == null)
                    throw new Exception("Bad Path");
            }
            // Reached only with an empty path, since the last part always returns or throws.
            return null;
        }

		/// <summary>
		/// Works like getSettingObject, but the last part is also looked up among the child groups.
		/// </summary>
		public static SettingGroup getGroupObject(this SettingGroup group, params string[] groupPath)
		{
			SettingGroup currentGroup = group;
			foreach (var pathPart in groupPath)
			{
				if (pathPart == groupPath.Last())
				{
					SettingGroup path = currentGroup.groups.FirstOrDefault((g) => g.name == pathPart);
					if (path == null)
						throw new Exception("Bad Path");
					else return path;
				}
				currentGroup = currentGroup.groups.FirstOrDefault((g) => g.name == pathPart);
				if (currentGroup == null)
					throw new Exception("Bad Path");
			}
			return null;
		}

		/// <summary>
		/// Assigns through the settingValue setter, which skips JObject values and equal values and
		/// raises PropertyChanged only on a real change.
		/// </summary>
		public static Setting setSetting(this SettingGroup group, object settingValue, params string[] settingPath)
        {
            SettingGroup currentGroup = group;
            foreach (var pathPart in settingPath)
            {
                if (pathPart == settingPath.Last())
                {
                    Setting path = currentGroup.settings.FirstOrDefault((s) => s.name == pathPart);
                    if (path == null)
                        throw new Exception("Bad Path");
                    else
                    {
                        path.settingValue = settingValue;
                        return path;
                    }
                }
                currentGroup = currentGroup.groups.FirstOrDefault((g) => g.name == pathPart);
                if (currentGroup == null)
                    throw new Exception("Bad Path");
            }
            return null;
        }

        /// <summary>
        /// Copies values onto same-named settings, then recurses into same-named groups. Names with
        /// no counterpart are skipped, so destination keeps settings the source lacks.
        /// </summary>
        public static void LoadInto(this SettingGroup source, SettingGroup destination)
        {
            foreach (Setting sourceSetting in source.settings)
            {
                Setting match = destination.settings.Where((s) => s.name == sourceSetting.name).FirstOrDefault();
                if (match != null)
                    match.settingValue = sourceSetting.settingValue;
            }

            foreach (SettingGroup sourceGroup in source.groups)
            {
                SettingGroup match = destination.groups.Where((g) => g.name == sourceGroup.name).FirstOrDefault();
                if (match != null)
                    LoadInto(sourceGroup, match);
            }
        }
    }
}
