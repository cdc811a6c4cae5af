/*
 * Fills Global.ParentStore with child-to-parent links by walking Global.Plugins. Each loaded
 * plugin instance is linked to its container. For input and output device plugins, each device is
 * also linked to its plugin and each channel to its device. Null instances, devices, channels and
 * channel lists are skipped, and every entry goes in through AddUnique. Only devices present at
 * the time of the call are recorded, so devices must already be populated.
 */
using ODIF.Extensions;

namespace ODIF
{
    public static class ParentStore
    {
        public static void BuildParentStore()
        {
            foreach(var p in Global.Plugins)
            {
                if (p.Instance != null)
                {
                    Global.ParentStore.AddUnique(p.Instance, p);
                    // The input and output branches perform the same walk; other plugin types
                    // contribute only their instance link.
                    if (p.PluginType == PluginTypes.InputDevice)
                    {
                        DevicePlugin dP = p.Instance as DevicePlugin;
                        foreach (Device d in dP.Devices)
                        {
                            if (d != null)
                            {
                                Global.ParentStore.AddUnique(d, dP);
                                // A device with no channel list still gets its own link to the
                                // plugin.
                                if (d.Channels != null)
                                {
                                    foreach (DeviceChannel o in d.Channels)
                                    {
                                        if (o != null)
                                        {
                                            Global.ParentStore.AddUnique(o, d);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (p.PluginType == PluginTypes.OutputDevice)
                    {
                        DevicePlugin dP = p.Instance as DevicePlugin;
                        foreach (Device d in dP.Devices)
                        {
                            if (d != null)
                            {
                                Global.ParentStore.AddUnique(d, dP);
                                if (d.Channels != null)
                                {
                                    foreach (DeviceChannel o in d.Channels)
                                    {
                                        if (o != null)
                                        {
                                            Global.ParentStore.AddUnique(o, d);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
     }
}
