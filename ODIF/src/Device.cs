using System;
using ODIF.Extensions;

namespace ODIF
{
    /// <summary>
    /// A device of a device plugin. Its channels are kept in Channels; its parent plugin is read
    /// from Global.ParentStore, where DeviceCollection.Add records it.
    /// </summary>
    public class Device : IDisposable
    {
        public Device()
        {
            Channels = new DeviceChannelCollection(this);
        }

        public string DeviceName { get; set; }

        public DeviceChannelCollection Channels { get; set; }

        public DataFlowDirection dataFlowDirection { get; protected set; }

        public DevicePlugin Parent
        {
            get
            {
                return Global.ParentStore.GetOrDefault(this);
            }
        }

        public virtual void Dispose()
        {
        }

        public override string ToString()
        {
            return DeviceName;
        }
    }

    public class InputDevice : Device
    {
        public InputDevice()
        {
            dataFlowDirection = DataFlowDirection.Input;
        }
    }

    public class OutputDevice : Device
    {
        public OutputDevice()
        {
            dataFlowDirection = DataFlowDirection.Output;
        }
    }
}
