/*
 * Holds the devices that belong to one plugin and announces every change to them. Add and Remove
 * each lock the backing collection and raise a cancellable preview event first. If no handler
 * cancels, they change the list, raise the application-wide input or output list change and then
 * the local "added" or "removed" event. Only Add records the device's parent plugin in
 * Global.ParentStore and calls Hash.BuildHash.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ODIF.Extensions;

namespace ODIF
{
    public class DeviceCollection : IEnumerable<Device>
    {

        public event EventHandler<PreviewDeviceEventArgs> DeviceAdding;
        public event EventHandler<DeviceEventArgs> DeviceAdded;
        public event EventHandler<PreviewDeviceEventArgs> DeviceRemoving;
        public event EventHandler<DeviceEventArgs> DeviceRemoved;

        private AsyncObservableCollection<Device> _devices;
        private DevicePlugin _parentPlugin;

        public int Count { get => _devices.Count(); }

        /// <summary>
        /// First throws InvalidOperationException when no device has this name; if two devices
        /// share a name, the earlier one in the list is returned.
        /// </summary>
        private Device this[string key]
        {
            get
            {
                return _devices.First(m => m.DeviceName == key);
            }
        }

        public DeviceCollection(DevicePlugin parentPlugin)
        {
            _devices = new AsyncObservableCollection<Device>();
            _parentPlugin = parentPlugin;
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _devices.GetEnumerator();
        }

        /// <summary>
        /// Unlike Remove, Add does not check whether the device is already present. A device passed
        /// twice is therefore stored twice and raises its events twice.
        /// </summary>
        public void Add(Device device)
        {
            lock (_devices)
            {
                PreviewDeviceEventArgs eventData = new PreviewDeviceEventArgs { Device = device, DevicePlugin = this._parentPlugin };
                DeviceAdding?.Invoke(this, eventData);

                // A cancelled add returns before any state changes, so ParentStore, the list and
                // the hash stay as they were.
                if (eventData.Cancel)
                    return;

                Global.ParentStore.AddUnique(device, this._parentPlugin);
                _devices.Add(device);
                // BuildHash runs after the device is in the list and before any listener is told,
                // so handlers of the list-change and DeviceAdded events already see the rebuilt
                // hash.
                Hash.BuildHash();
                callDeviceListChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, device));

                DeviceAdded?.Invoke(this, new DeviceEventArgs { Device = device, DevicePlugin = this._parentPlugin });
            }

        }
        public void Remove(Device device)
        {
            lock (_devices)
            {
                PreviewDeviceEventArgs eventData = new PreviewDeviceEventArgs { Device = device, DevicePlugin = this._parentPlugin };
                DeviceRemoving?.Invoke(this, eventData);

                if (eventData.Cancel)
                    return;

                // A device not in the list is skipped quietly, but only after DeviceRemoving
                // handlers have already been called for it.
                if (!_devices.Contains(device)) { return; }

                _devices.Remove(device);
                callDeviceListChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, device));
                DeviceRemoved?.Invoke(this, new DeviceEventArgs { Device = device, DevicePlugin = this._parentPlugin });
            }
        }

        /// <summary>
        /// Tells the application of the change, as an output list change for an output device
        /// plugin and as an input list change otherwise.
        /// </summary>
        private void callDeviceListChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_parentPlugin is OutputDevicePlugin)
                Global.CallOutputDeviceListChanged(this, e);
            else
                Global.CallInputDeviceListChanged(this, e);
        }

        IEnumerator<Device> IEnumerable<Device>.GetEnumerator()
        {
            return _devices.GetEnumerator();
        }
    }

    /// <summary>
    /// Every handler receives the same instance, and Cancel is read only once all of them have run,
    /// so the last handler to set it decides.
    /// </summary>
    public class PreviewDeviceEventArgs : EventArgs
    {
        public bool Cancel;
        public Device Device { get; set; }
        public DevicePlugin DevicePlugin { get; set; }
    }

    public class DeviceEventArgs : EventArgs
    {
        public Device Device { get; set; }
        public DevicePlugin DevicePlugin { get; set; }
    }
}
