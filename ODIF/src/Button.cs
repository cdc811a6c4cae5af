/*
 * A channel whose value is a Boolean that starts as false.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Windows.Media;

namespace ODIF
{
    [JsonObject(IsReference = true, ItemTypeNameHandling = TypeNameHandling.All)]
    public class Button : DeviceChannel
    {
        public Button(String channelName, DataFlowDirection dataFlowDirection, String channelDescription = "", ImageSource icon = null) : base(channelName, dataFlowDirection, channelDescription, icon)
        {
            _Value = false;
        }


        public Button()
        {
            _Value = false;
            // Goes through the setter after the field is set; both hold false, so the comparison
            // finds no change and raises no PropertyChanged.
            Value = false;
        }
    }
}
