/*
 * Sets up a shared test environment and the plugin classes the tests load. The module initializer
 * runs before any test, points XDG_CONFIG_HOME at a new temporary folder and resolves
 * PresentationCore from the wpf subfolder. Restart swaps Global's private store for a new one
 * through reflection, and InstallTestPlugins then copies this assembly into the plugins folder so
 * the loader finds TestPadPlugin, TestOutPlugin and InvertPlugin.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Loader;
using ODIF;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorbeZa.Tests
{
    /// <summary>
    /// Points the data folder at a fresh temporary folder before anything touches Global, and
    /// starts the framework anew as the program does at start-up.
    /// </summary>
    public static class TestEnvironment
    {
        [ModuleInitializer]
        internal static void Init()
        {
            // A GUID in the folder name gives each run its own empty data folder.
            string home = Path.Combine(Path.GetTempPath(), "dorbeza-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            // Only PresentationCore is redirected; any other name returns null, which leaves
            // normal resolution failure in place.
            AssemblyLoadContext.Default.Resolving += (context, name) => name.Name == "PresentationCore"
                ? context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "wpf", "PresentationCore.dll"))
                : null;
        }

        /// <summary>
        /// A new GlobalStore, as a new start of the program would make, keeping the data folder.
        /// </summary>
        public static void Restart()
        {
            // GlobalStore is not public, so it is looked up by name and built with its non-public
            // constructor.
            Type store = typeof(Global).Assembly.GetType("ODIF.GlobalStore");
            typeof(Global).GetField("Store", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, Activator.CreateInstance(store, true));
        }

        /// <summary>
        /// Starts anew and installs this test assembly, with its plugin classes, as a plugin.
        /// </summary>
        public static void InstallTestPlugins()
        {
            Restart();
            string folder = Path.Combine(Global.PluginsDirectory, "TestPlugins");
            Directory.CreateDirectory(folder);
            string location = typeof(TestEnvironment).Assembly.Location;
            // Overwriting lets several tests install the plugin again in the same run.
            File.Copy(location, Path.Combine(folder, Path.GetFileName(location)), true);
        }
    }

    [PluginInfo(PluginName = "Test Pad", PluginVersion = "1.0")]
    public class TestPadPlugin : InputDevicePlugin, DynamicDeviceList
    {
        public void AddDevice()
        {
            // The number comes from the current count: with no devices the name is "Pad 1", and
            // with one device it is "Pad 2".
            var device = new InputDevice { DeviceName = "Pad " + (Devices.Count + 1) };
            device.Channels.Add(new ODIF.Button { ChannelName = "A", dataFlowDirection = DataFlowDirection.Input });
            Devices.Add(device);
        }

        public void RemoveDevice(Device device)
        {
            Devices.Remove(device);
        }
    }

    [PluginInfo(PluginName = "Test Out", PluginVersion = "1.0")]
    public class TestOutPlugin : OutputDevicePlugin, DynamicDeviceList
    {
        public void AddDevice()
        {
            var device = new OutputDevice { DeviceName = "Out " + (Devices.Count + 1) };
            device.Channels.Add(new ODIF.Button { ChannelName = "X", dataFlowDirection = DataFlowDirection.Output });
            // Y is the second channel, index 1, which the plugin tests read by index.
            device.Channels.Add(new ODIF.Button { ChannelName = "Y", dataFlowDirection = DataFlowDirection.Output });
            Devices.Add(device);
        }

        public void RemoveDevice(Device device)
        {
            Devices.Remove(device);
        }
    }

    [PluginInfo(PluginName = "Invert", PluginVersion = "1.0")]
    public class InvertPlugin : InputModificationPlugin
    {
        public override void SetValue(object inValue)
        {
            // The input is negated as a bool; input that is not a bool throws
            // InvalidCastException.
            Value = !(bool)inValue;
        }
    }
}
