/*
 * Tests SettingGroup persistence and related Global features. Saved values are loaded back into
 * the existing groups and settings by name. A stored device channel is written as a "$ref" to its
 * handle and comes back as a DormantDeviceChannel that links once the device exists. A settings
 * overlay is routed to its own handlers when any are attached, and language files make a round
 * trip through the localization folder.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using ODIF;
using ODIF.Localization;
using Xunit;

namespace DorbeZa.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Volume is passed as a string while its type is Integer; the first test expects it to
        /// load back as the integer 7.
        /// </summary>
        private static SettingGroup group(string volume, string language)
        {
            var root = new SettingGroup("Root", "");
            var audio = new SettingGroup("Audio", "");
            var text = new SettingGroup("Text", "");
            audio.settings.Add(new Setting("Volume", "", SettingControl.Numeric, SettingType.Integer, volume));
            audio.settings.Add(new Setting("Muted", "", SettingControl.Checkbox, SettingType.Bool, false));
            text.settings.Add(new Setting("Language", "", SettingControl.Dropdown, SettingType.Text, language));
            root.groups.Add(audio);
            root.groups.Add(text);
            return root;
        }

        [Fact]
        public void SettingsSaveAndLoadBackIntoTheSameGroupsByName()
        {
            TestEnvironment.Restart();
            SettingGroup saved = group("7", "de-DE");
            saved.setSetting(true, "Audio", "Muted");
            saved.saveSettings("merge-test");

            SettingGroup loaded = group("1", "en-US");
            // Moving the groups reverses their order, so loading must match groups by name, not by
            // position.
            loaded.groups.Move(0, 1);
            // These objects are kept to check that loading writes into the existing instances
            // instead of replacing them.
            SettingGroup audio = loaded.getGroupObject("Audio");
            Setting muted = loaded.getSettingObject("Audio", "Muted");
            loaded.loadSettings("merge-test");

            Assert.Equal(2, loaded.groups.Count);
            Assert.Same(audio, loaded.getGroupObject("Audio"));
            Assert.Same(muted, loaded.getSettingObject("Audio", "Muted"));
            Assert.Equal(7, loaded.getSetting("Audio", "Volume"));
            Assert.True(loaded.getSetting("Audio", "Muted"));
            Assert.Equal("de-DE", loaded.getSetting("Text", "Language"));
        }

        [Fact]
        public void AStoredChannelResolvesDormantAndLinksWhenItsDeviceArrives()
        {
            TestEnvironment.InstallTestPlugins();
            Global.LoadPlugins(true);
            PluginContainer pad = Global.Plugins.Single(p => p.PluginClassType == typeof(TestPadPlugin));
            pad.DynamicDevicesCount = 1;
            pad.activate();
            var saved = new SettingGroup("Channels", "");
            // The setting holds the live DeviceChannel taken from Global.Hashes.
            saved.settings.Add(new Setting("Trigger", "", SettingControl.InputChannelSelector, SettingType.UIElement, Global.Hashes["TestPad.inPad1.inA"]));
            saved.saveSettings("channel-test");
            // The file stores only a "$ref" to the channel's reference handle.
            Assert.Contains("\"$ref\":\"TestPad.inPad1.inA\"", File.ReadAllText(Path.Combine(Global.DataDirectory, "settings", "channel-test.json")));

            // After reinstalling without activation the channel does not exist, so loading yields
            // a DormantDeviceChannel that holds its path.
            TestEnvironment.InstallTestPlugins();
            Global.LoadPlugins(true);
            var loaded = new SettingGroup("Channels", "");
            loaded.settings.Add(new Setting("Trigger", "", SettingControl.InputChannelSelector, SettingType.UIElement, null));
            loaded.loadSettings("channel-test");
            DormantDeviceChannel dormant = Assert.IsType<DormantDeviceChannel>(loaded.getSetting("Trigger"));
            Assert.Equal("TestPad.inPad1.inA", dormant.channelPath);

            pad = Global.Plugins.Single(p => p.PluginClassType == typeof(TestPadPlugin));
            pad.DynamicDevicesCount = 1;
            // Activating creates the device; the dormant channel then shares the real channel's
            // Parent and mirrors its Value.
            pad.activate();
            DeviceChannel real = Global.Hashes["TestPad.inPad1.inA"];
            Assert.Same(real.Parent, dormant.Parent);
            real.Value = true;
            Assert.True(dormant.Value);

            (pad.Instance as DynamicDeviceList).AddDevice();
            // Reads the event's backing field to check that adding another device did not
            // subscribe the dormant channel to the real channel a second time.
            var handlers = (System.Delegate)typeof(DeviceChannel).GetField("PropertyChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(real);
            Assert.Single(handlers.GetInvocationList(), h => h.Target == dormant);

            // The test expects that removing the second device does not link a dormant channel
            // made after its target already exists.
            var notYetLinked = new DormantDeviceChannel("TestPad.inPad1.inA");
            (pad.Instance as DynamicDeviceList).RemoveDevice(pad.Devices.Last());
            Assert.Null(notYetLinked.Parent);
        }

        [Fact]
        public void ASettingsOverlayGoesToItsOwnHandlersAndElseToTheSettingsPage()
        {
            var group = new SettingGroup("Overlay", "");
            SettingGroup edited = null, overlaid = null;
            System.EventHandler<EditSettingsEventArgs> onEdit = (s, e) => edited = e.settingGroup;
            System.EventHandler<EditSettingsEventArgs> onOverlay = (s, e) => overlaid = e.settingGroup;
            Global.EditSettingsCalled += onEdit;
            try
            {
                // With no overlay handler attached, the call falls back to EditSettingsCalled.
                Global.PopupSettingsOverlay(group);
                Assert.Same(group, edited);

                edited = null;
                Global.PopupSettingsOverlayCalled += onOverlay;
                // Once an overlay handler is attached, only that handler receives the group.
                Global.PopupSettingsOverlay(group);
                Assert.Same(group, overlaid);
                Assert.Null(edited);
            }
            finally
            {
                // The handlers are removed so they do not fire in later tests.
                Global.EditSettingsCalled -= onEdit;
                Global.PopupSettingsOverlayCalled -= onOverlay;
            }
        }

        [Fact]
        public void LanguageFilesSaveAndLoad()
        {
            TestEnvironment.Restart();
            LocalizedStrings.Add("fr-FR", "Hello", "Bonjour");
            LocalizedStrings.saveLanguageFiles();
            // Add filed the entry under the caller's type name. Removing it from memory means
            // Retreive succeeds only if loadLanguageFiles reads it back from fr-FR.lang.
            LocalizedStrings.dictionary[CultureInfo.GetCultureInfo("fr-FR")][typeof(SettingsTests).ToString()].Remove("Hello");

            LocalizedStrings.loadLanguageFiles();

            Assert.Equal("Bonjour", LocalizedStrings.Retreive(CultureInfo.GetCultureInfo("fr-FR"), typeof(SettingsTests), "Hello"));
            Assert.True(File.Exists(Path.Combine(Global.DataDirectory, "localization", "fr-FR.lang")));
        }
    }
}
