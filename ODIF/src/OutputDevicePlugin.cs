/*
 * Marks a device plugin as receiving output; all behaviour comes from DevicePlugin.
 */
namespace ODIF
{
    public class OutputDevicePlugin : DevicePlugin
    {
        public OutputDevicePlugin ()
        {
        }
    }
}
