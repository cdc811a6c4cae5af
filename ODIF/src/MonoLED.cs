/*
 * A channel with no starting value; only the parameterless base constructor runs.
 */
using Newtonsoft.Json;

namespace ODIF
{
    public class MonoLED : DeviceChannel
    {
        public MonoLED()
        {
        }
    }
}
