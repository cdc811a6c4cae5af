using ODIF;

namespace UpdatablePlugin
{
    /// <summary>
    /// Catalogue file 3 of the server stand-in's sample data, released there as 1.2.
    /// </summary>
    [PluginInfo(PluginName = "Updatable", PluginVersion = "1.0", PluginID = 3)]
    public class UpdatablePlugin : ApplicationPlugin
    {
    }
}
