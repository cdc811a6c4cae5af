using System;
using System.Reflection;
using ODIF.Extensions;

namespace ODIF
{
    /// <summary>
    /// Stands in for a channel known only by its path and links to the real channel once a device
    /// list addition makes that path resolvable.
    /// </summary>
    public class DormantDeviceChannel : DeviceChannel, IReferenceable
    {
        private string _channelPath;
        DeviceChannel linkedChannel;

        public string channelPath
        {
            set
            {
                // Null and unchanged paths are ignored. The list-change handlers are added once,
                // whatever the number of changes.
                if (value != _channelPath && value != null)
                {
                    _channelPath = value;
                    Global.InputDeviceListChanged -= Global_DeviceListChanged;
                    Global.OutputDeviceListChanged -= Global_DeviceListChanged;
                    Global.InputDeviceListChanged += Global_DeviceListChanged;
                    Global.OutputDeviceListChanged += Global_DeviceListChanged;
                }
            }
            get { return _channelPath; }
        }

        private void Global_DeviceListChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Add) return;
            
            // After linking, description, icon, value and handle are copied once, then property
            // changes are mirrored both ways by reflected property name. A later addition links
            // anew, moving the handlers from the channel linked before.
            if(Global.Hashes.ContainsKey(channelPath))
            {
                if (linkedChannel != null) linkedChannel.PropertyChanged -= LinkedChannel_PropertyChanged;
                linkedChannel = Global.Hashes[channelPath];

                Global.ParentStore.AddUnique(this, linkedChannel.Parent);
                this.referenceHandle = linkedChannel.referenceHandle;

                this.ChannelDescription = linkedChannel.ChannelDescription;
                this.ChannelIcon = linkedChannel.ChannelIcon;
                this.Value = linkedChannel.Value;
                linkedChannel.PropertyChanged += LinkedChannel_PropertyChanged;
                this.PropertyChanged -= DormantDeviceChannel_PropertyChanged;
                this.PropertyChanged += DormantDeviceChannel_PropertyChanged;
            }
        }

        private void DormantDeviceChannel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The mirroring stops because the Value setter raises PropertyChanged only when the
            // value differs. The property named in the event must exist on both types; one with no
            // setter this type can reach (IsInUse) is not mirrored.
            if (linkedChannel != null && linkedChannel.GetType().GetProperty(e.PropertyName).CanWrite) linkedChannel.GetType().GetProperty(e.PropertyName).SetValue(linkedChannel, this.GetType().GetProperty(e.PropertyName).GetValue(this));
        }

        private void LinkedChannel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (this.GetType().GetProperty(e.PropertyName).CanWrite) this.GetType().GetProperty(e.PropertyName).SetValue(this, sender.GetType().GetProperty(e.PropertyName).GetValue(sender));
        }

        bool isDormant = true;

        public DormantDeviceChannel()
        {

        }

        public DormantDeviceChannel(string channelPath)
        {
            this.channelPath = channelPath;
        }

        public string referenceHandle { get { return channelPath; } set { channelPath = value; } }
    }
}
