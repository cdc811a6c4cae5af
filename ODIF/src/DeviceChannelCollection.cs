/*
 * Holds one device's channels behind add and remove operations that handlers can veto. Each Add or
 * Remove runs under a lock on the inner collection. It raises the preview event, stops if a
 * handler set Cancel, changes the list, rebuilds the global hashes through Hash.BuildHash and then
 * raises the completed event. Add also records the owning device in Global.ParentStore, which
 * DeviceChannel.Parent reads. Channels can be read by index or by name, and enumeration goes
 * straight to the inner collection.
 */
using ODIF.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ODIF
{
    public class DeviceChannelCollection : IEnumerable, IEnumerable<DeviceChannel>
    {
        private AsyncObservableCollection<DeviceChannel> _channels;
        private Device _parentDevice;

        #region Delegates and Events
        public event EventHandler<PreviewChannelEventArgs> ChannelAdding;
        public event EventHandler<ChannelEventArgs> ChannelAdded;

        public event EventHandler<PreviewChannelEventArgs> ChannelRemoving;
        public event EventHandler<ChannelEventArgs> ChannelRemoved;
        #endregion

        #region Properties

        public DeviceChannel this[string key]
        {
            get
            {
                // First throws when no channel has the name; when several share a name, the
                // earliest added is returned.
                return _channels.First(m => m.ChannelName == key);
            }
        }

        public DeviceChannel this[Int32 index]
        {
            get
            {
                return _channels[index];
            }

        }
        #endregion


        #region Constructor
        public DeviceChannelCollection(Device parentDevice)
        {
            _channels = new AsyncObservableCollection<DeviceChannel>();
            _parentDevice = parentDevice;
        }
        #endregion

        #region Enumerator Helpers
        public IEnumerator GetEnumerator()
        {
            return _channels.GetEnumerator();
        }
        #endregion

        #region Overrides
        public void Add(DeviceChannel deviceChannel)
        {
            lock (_channels)
            {
                // Handlers see the channel and the owning device, and they can set Cancel to stop
                // the add before anything changes.
                var cancelRequest = new PreviewChannelEventArgs() { Channel = deviceChannel, Device = this._parentDevice };

                if (ChannelAdding != null)
                    ChannelAdding(this, cancelRequest);

                if (cancelRequest.Cancel == true)
                    return;

                
                // Runs before the channel enters the list and before the hashes are rebuilt, so
                // the parent is known by then. The list itself does not check for duplicates.
                Global.ParentStore.AddUnique(deviceChannel, _parentDevice);

                _channels.Add(deviceChannel);

                // Rebuilt after each add, so the new channel's handle exists when ChannelAdded
                // runs.
                Hash.BuildHash();

                if (ChannelAdded != null)
                    ChannelAdded(this, new ChannelEventArgs() { Channel = deviceChannel, Device = _parentDevice });
            }
        }

        public void Remove(DeviceChannel deviceChannel)
        {
            lock (_channels)
            {
                var cancelRequest = new PreviewChannelEventArgs() { Channel = deviceChannel, Device = this._parentDevice };

                if (ChannelRemoving != null)
                    ChannelRemoving(this, cancelRequest);
                   
                if (cancelRequest.Cancel == true)
                    return;

                // ChannelRemoving fires even for a channel that is not in this collection; only
                // after the veto does a missing channel end the call, without ChannelRemoved.
                if (_channels.Contains(deviceChannel) == false)
                    return;

                // The channel's ParentStore entry is left as it is here.
                _channels.Remove(deviceChannel);

                Hash.BuildHash();

                if(ChannelRemoved != null)
                     ChannelRemoved(this, new ChannelEventArgs() { Channel = deviceChannel, Device = _parentDevice });
            }
        }

        System.Collections.Generic.IEnumerator<DeviceChannel> IEnumerable<DeviceChannel>.GetEnumerator()
        {
            return ((IEnumerable<DeviceChannel>)_channels).GetEnumerator();
        }
        #endregion
    }

    #region Event Helpers
    public class PreviewChannelEventArgs : EventArgs
    {
        public DeviceChannel Channel { get; set; }
        public Device Device { get; set; }

        /// <summary>
        /// A public field that defaults to false, so handlers that ignore it let the operation go
        /// ahead.
        /// </summary>
        public Boolean Cancel;
    }

    public class ChannelEventArgs : EventArgs
    {
        public DeviceChannel Channel { get; set; }
        public Device Device { get; set; }
    }
    #endregion
}
