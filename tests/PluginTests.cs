/*
 * Tests the plugin framework in Global with the plugin classes this assembly carries. Most tests
 * start from TestEnvironment.InstallTestPlugins, which gives a fresh GlobalStore with this
 * assembly copied in as a plugin, and then load plugins. The tests check plugin kinds, activation
 * and device counts that persist across a restart, parent links, reference handles, list events
 * and update checks. The last test checks that AsyncObservableCollection still raises changes when
 * it was made on a thread without a SynchronizationContext.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ODIF;
using Xunit;

namespace DorbeZa.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// Single throws when no container, or more than one, has the class type, so a plugin that
        /// fails to load or loads twice fails the test at this call.
        /// </summary>
        private static PluginContainer container<T>()
        {
            return Global.Plugins.Single(p => p.PluginClassType == typeof(T));
        }

        [Fact]
        public void PluginsAreFoundActivatedAndRestoredAfterARestart()
        {
            TestEnvironment.InstallTestPlugins();
            Global.LoadPlugins();
            PluginContainer pad = container<TestPadPlugin>();
            Assert.Equal(PluginTypes.InputDevice, pad.PluginType);
            Assert.Equal(PluginTypes.OutputDevice, container<TestOutPlugin>().PluginType);
            Assert.Equal(PluginTypes.InputModification, container<InvertPlugin>().PluginType);
            // A newly installed plugin starts inactive.
            Assert.False(pad.isActive);

            // Setting isActive creates Instance. The two AddDevice calls give "Pad 1" and "Pad 2",
            // because each name uses Devices.Count + 1.
            pad.isActive = true;
            Assert.IsType<TestPadPlugin>(pad.Instance);
            (pad.Instance as DynamicDeviceList).AddDevice();
            (pad.Instance as DynamicDeviceList).AddDevice();
            Global.StopPlugins();

            // The test expects the activation state and the number of dynamic devices, saved
            // before the restart, to come back after loading again.
            TestEnvironment.Restart();
            Global.LoadPlugins();
            pad = container<TestPadPlugin>();
            Assert.True(pad.isActive);
            Assert.Equal(new[] { "Pad 1", "Pad 2" }, pad.Devices.Select(d => d.DeviceName));
            // TestOut was never activated, so it stays inactive after the restart.
            Assert.False(container<TestOutPlugin>().isActive);

            Assert.Equal(2, Global.ConnectedDevices.Count);
            // Deactivating drops Instance and removes the plugin's devices from ConnectedDevices.
            pad.isActive = false;
            Assert.Null(pad.Instance);
            Assert.Empty(Global.ConnectedDevices);
        }

        [Fact]
        public void DevicesAndChannelsGetParentsAndPathsAndAreAnnounced()
        {
            TestEnvironment.InstallTestPlugins();
            Global.LoadPlugins();
            var inputEvents = new List<NotifyCollectionChangedEventArgs>();
            var outputEvents = new List<NotifyCollectionChangedEventArgs>();
            // The handlers are attached after loading, so they record only the changes that
            // activation and AddDevice cause.
            Global.InputDeviceListChanged += (s, e) => inputEvents.Add(e);
            Global.OutputDeviceListChanged += (s, e) => outputEvents.Add(e);

            PluginContainer pad = container<TestPadPlugin>();
            // Setting the count before activate makes activation create exactly one device, which
            // Single below relies on.
            pad.DynamicDevicesCount = 1;
            pad.activate();
            PluginContainer output = container<TestOutPlugin>();
            output.isActive = true;
            (output.Instance as DynamicDeviceList).AddDevice();

            Device device = pad.Devices.Single();
            DeviceChannel channel = device.Channels[0];
            Assert.Same(pad.Instance, device.Parent);
            Assert.Same(pad, device.Parent.Parent);
            Assert.Same(device, channel.Parent);
            // The expected handle is the plugin name without spaces, then the direction prefix
            // with the device name, then the direction prefix with the channel name. The output
            // device's second channel gives "TestOut.outOut1.outY" in the same way.
            Assert.Equal("TestPad.inPad1.inA", channel.referenceHandle);
            Assert.Equal("TestPad.inPad1.inA", channel.ToString());
            // Global.Hashes resolves both channel handles and plugin handles to the live objects.
            Assert.Same(channel, Global.Hashes["TestPad.inPad1.inA"]);
            Assert.Same(pad, Global.Hashes["TestPad"]);
            Assert.Equal("TestOut.outOut1.outY", output.Devices.Single().Channels[1].referenceHandle);

            Assert.Equal(device, inputEvents.Single().NewItems[0]);
            Assert.Equal(NotifyCollectionChangedAction.Add, outputEvents.Single().Action);
            // The output device is not in ConnectedDevices; only the input device is.
            Assert.Equal(new[] { device }, Global.ConnectedDevices);

            (pad.Instance as DynamicDeviceList).RemoveDevice(device);
            Assert.Equal(NotifyCollectionChangedAction.Remove, inputEvents.Last().Action);
            Assert.Empty(Global.ConnectedDevices);
        }

        [Fact]
        public void UpdateAvailableComparesVersionsAndIsInstalledMatchesServerIds()
        {
            TestEnvironment.InstallTestPlugins();
            Global.LoadPlugins(true);
            PluginContainer pad = container<TestPadPlugin>();
            Assert.False(pad.UpdateAvailable);

            // Writing the private field sets server info directly. The plugin's own version is
            // "1.0", from its PluginInfo.
            var serverInfo = typeof(PluginContainer).GetField("_PluginServerInfo", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // "1.10" is newer than 1.0, so an update is reported. "0.9" is older, and "beta"
            // cannot be compared, so the test expects false for both rather than an exception.
            serverInfo.SetValue(pad, new DLFile { release = "1.10" });
            Assert.True(pad.UpdateAvailable);
            serverInfo.SetValue(pad, new DLFile { release = "0.9" });
            Assert.False(pad.UpdateAvailable);
            serverInfo.SetValue(pad, new DLFile { release = "beta" });
            Assert.False(pad.UpdateAvailable);

            // With no PluginVersion in PluginInfo, the version falls back to the assembly's
            // version.
            Assert.Equal(typeof(UnversionedPlugin).Assembly.GetName().Version, new PluginContainer(typeof(UnversionedPlugin)).PluginVersion);

            // Only file_id changes between these two cases: "0" counts as installed and "42" does
            // not.
            Assert.True(new DLFile { file_id = "0" }.isInstalled);
            Assert.False(new DLFile { file_id = "42" }.isInstalled);
        }

        /// <summary>
        /// This class is never installed; it is only wrapped in a container directly, to read its
        /// version.
        /// </summary>
        [PluginInfo(PluginName = "Unversioned")]
        private class UnversionedPlugin : InputModificationPlugin
        {
        }

        [Fact]
        public void ACollectionMadeWithoutAContextRaisesChangesMadeUnderOne()
        {
            AsyncObservableCollection<int> collection = null;
            // Running the constructor on a new thread means the collection is made with no
            // SynchronizationContext current.
            var maker = new System.Threading.Thread(() => collection = new AsyncObservableCollection<int>());
            maker.Start();
            maker.Join();
            var actions = new List<NotifyCollectionChangedAction>();
            collection.CollectionChanged += (s, e) => actions.Add(e.Action);

            System.Threading.SynchronizationContext previous = System.Threading.SynchronizationContext.Current;
            // A plain SynchronizationContext is installed only while the collection is changed,
            // and the finally block restores the previous one so other code on this thread is not
            // affected.
            System.Threading.SynchronizationContext.SetSynchronizationContext(new System.Threading.SynchronizationContext());
            try
            {
                collection.Add(1);
                collection.Remove(1);
            }
            finally
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(previous);
            }
            // Both changes must have reached the handler, in order.
            Assert.Equal(new[] { NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Remove }, actions);
        }
    }
}
