/*
 * Rebuilds both lookup tables from scratch under a lock on Global.Hashes, with Hashes mapping each
 * path to its object and InverseHashes mapping each object back to its path. An inactive plugin,
 * or one whose instance is not a DevicePlugin, gets only its own path. ParentStore is rebuilt
 * after the lock is released.
 */
using System.Linq;

namespace ODIF
{
    /// <summary>
    /// Builds the path of every plugin container, device and channel: the safe names joined
    /// with dots, e.g. "MyPad.inPad1.inButtonA".
    /// </summary>
    public static class Hash
    {
        public static void BuildHash()
        {
            lock (Global.Hashes)
            {
                Global.Hashes.Clear();
                Global.InverseHashes.Clear();
                // A snapshot copy, so plugins that are added or removed during the rebuild do not
                // break the loop.
                foreach (PluginContainer p in Global.Plugins.ToList())
                {
                    string pluginPath = p.PluginSafeName;
                    add(pluginPath, p);
                    if (!p.isActive || !(p.Instance is DevicePlugin))
                        continue;
                    foreach (Device d in p.Devices)
                    {
                        string devicePath = pluginPath + "." + d.DeviceSafeName();
                        add(devicePath, d);
                        foreach (DeviceChannel c in d.Channels)
                            add(devicePath + "." + c.safeName(), c);
                    }
                }
            }
            ParentStore.BuildParentStore();
        }

        private static void add(string path, object item)
        {
            // The indexer overwrites existing entries, so if two items share a path, the last one
            // added wins in Hashes.
            Global.Hashes[path] = item;
            Global.InverseHashes[item] = path;
        }
    }
}
