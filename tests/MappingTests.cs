/*
 * Tests mapping behaviour on test plugins. start() loads them, gives each plugin that is not an
 * input-modification plugin one device and activates it, so channels get paths such as
 * "TestPad.inPad1.inA". Each test then looks channels up through Global.Hashes, adds connectors to
 * Global.Mappings, and checks how values flow, how mappings merge, and the basic and saved forms.
 */
using System.Linq;
using ODIF;
using Xunit;

namespace DorbeZa.Tests
{
    public class MappingTests
    {
        private static Device[] devices;

        /// <summary>
        /// One active pad with one device and one active output plugin with one device.
        /// </summary>
        private static void start()
        {
            TestEnvironment.InstallTestPlugins();
            // Loading fills Global.Plugins; the devices and hash paths used below exist only after
            // each plugin is activated.
            Global.LoadPlugins(true);
            foreach (var plugin in Global.Plugins.Where(p => p.PluginType != PluginTypes.InputModification))
            {
                // One dynamic device per plugin gives the device names ending in 1, such as inPad1
                // and outOut1.
                plugin.DynamicDevicesCount = 1;
                plugin.activate();
            }
            devices = Global.Plugins.SelectMany(p => p.Devices).ToArray();
        }

        private static DeviceChannel channel(string path)
        {
            return Global.Hashes[path];
        }

        [Fact]
        public void AValueReachesMappedChannelsDirectlyAndThroughAModificationPlugin()
        {
            start();
            DeviceChannel source = channel("TestPad.inPad1.inA");
            InitialMappingConnector mapping = MappingExtensions.CreateMapping("TestPad.inPad1.inA", "TestOut.outOut1.outX");
            // This nested connector sends the value through its own InvertPlugin instance, and the
            // inverted result goes to outY.
            mapping.Connectors.Add(new MappingConnector
            {
                Plugin = Global.Plugins.Single(p => p.PluginClassType == typeof(InvertPlugin)),
                Mappings = { channel("TestOut.outOut1.outY") }
            });
            // The test expects a channel to count as in use only while a mapping that contains it
            // is in Global.Mappings.
            Assert.False(source.IsInUse);
            Global.Mappings.Add(mapping);
            Assert.True(source.IsInUse);
            Assert.True(channel("TestOut.outOut1.outY").IsInUse);

            // True goes straight to outX, and through the inverting plugin reaches outY as false;
            // false gives the opposite.
            source.Value = true;
            Assert.True(channel("TestOut.outOut1.outX").Value);
            Assert.False(channel("TestOut.outOut1.outY").Value);
            source.Value = false;
            Assert.False(channel("TestOut.outOut1.outX").Value);
            Assert.True(channel("TestOut.outOut1.outY").Value);

            // The source's handler checks Global.Mappings.Contains, so once the mapping is
            // removed, changing the source reaches nothing and outX keeps the false from before.
            Global.Mappings.Remove(mapping);
            Assert.False(source.IsInUse);
            Assert.False(channel("TestOut.outOut1.outY").IsInUse);
            source.Value = true;
            Assert.False(channel("TestOut.outOut1.outX").Value);

            // The initializer replaces the Mappings list with null; the test expects a target of a
            // nested connector to be marked in use anyway.
            var noTargetList = new InitialMappingConnector(source) { Mappings = null };
            noTargetList.Connectors.Add(new MappingConnector { Mappings = { channel("TestOut.outOut1.outY") } });
            Global.Mappings.Add(noTargetList);
            Assert.True(channel("TestOut.outOut1.outY").IsInUse);
        }

        [Fact]
        public void AnAxisCentresBetweenItsLimits()
        {
            // GetUninitializedObject skips the constructor, so only the two limits set below
            // affect center_Value.
            var axis = (JoyAxis)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(JoyAxis));
            axis.min_Value = -1;
            axis.max_Value = 1;
            Assert.Equal(0, axis.center_Value);
            axis.min_Value = 0;
            axis.max_Value = 255;
            // The midpoint of 0 and 255 is 127.5; the test expects it rounded up to 128.
            Assert.Equal(128, axis.center_Value);
        }

        [Fact]
        public void SimplifyMappingsMergesMappingsOfOneSourceAndDropsEmptyOnes()
        {
            start();
            Global.Mappings.Add(MappingExtensions.CreateMapping("TestPad.inPad1.inA", "TestOut.outOut1.outX"));
            InitialMappingConnector duplicate = MappingExtensions.CreateMapping("TestPad.inPad1.inA", "TestOut.outOut1.outY");
            duplicate.Connectors.Add(new MappingConnector());
            Global.Mappings.Add(duplicate);
            Global.Mappings.Add(MappingExtensions.CreateMapping("TestPad.inPad1.inA", "TestOut.outOut1.outX"));
            // This source path resolves to no channel, so the test expects this mapping to be
            // dropped.
            Global.Mappings.Add(MappingExtensions.CreateMapping("No.such.path", "TestOut.outOut1.outX"));

            // The three mappings from inA should merge into one, listing outX once and then outY,
            // while the nested connector moves off the duplicate.
            MappingExtensions.SimplifyMappings();

            InitialMappingConnector merged = Global.Mappings.Single();
            Assert.Same(channel("TestPad.inPad1.inA"), merged.SourceChannel);
            Assert.Equal(new[] { "TestOut.outOut1.outX", "TestOut.outOut1.outY" }, merged.Mappings.Select(c => c.referenceHandle));
            // With two targets, the basic form has no single destination channel.
            Assert.False(merged.toBasicMapping().DestinationChannel != null);
            Assert.Empty(duplicate.Connectors);
            Assert.Single(merged.Connectors);
        }

        [Fact]
        public void BasicAndSavedFormsOfAMapping()
        {
            start();
            InitialMappingConnector mapping = MappingExtensions.CreateMapping(channel("TestPad.inPad1.inA"), channel("TestOut.outOut1.outX"));
            Assert.Same(channel("TestOut.outOut1.outX"), mapping.toBasicMapping().DestinationChannel);
            mapping.Connectors.Add(new MappingConnector { Mappings = { channel("TestOut.outOut1.outY") } });
            Assert.True(mapping.toBasicMapping().IsAdvanced);

            // The saved form holds hash paths, not channels, for the top level and for each nested
            // connector.
            SerializableMappingConnector saved = mapping.toSerializable();
            Assert.Equal(new[] { "TestOut.outOut1.outX" }, saved.Mappings);
            Assert.Equal(new[] { "TestOut.outOut1.outY" }, saved.Connectors.Single().Mappings);
        }

        [Fact]
        public void APluginIsSavedByItsClassNameAndReadBackToItsContainer()
        {
            start();
            PluginContainer invert = Global.Plugins.Single(p => p.PluginClassType == typeof(InvertPlugin));
            string json = Newtonsoft.Json.JsonConvert.SerializeObject(invert);
            // The container is written as the JSON string of its plugin class's full name, and
            // reading it back gives the same loaded container instance, not a new one.
            Assert.Equal("\"DorbeZa.Tests.InvertPlugin\"", json);
            Assert.Same(invert, Newtonsoft.Json.JsonConvert.DeserializeObject<PluginContainer>(json));
        }
    }
}
