/*
 * Base for plugins that own a set of devices. The constructor binds a new DeviceCollection to this
 * plugin. Parent finds the plugin's container in the global plugin list on first use and caches
 * it. Disposal tears down every device under a lock on the collection. The input and output plugin
 * types derive from it and add nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace ODIF
{
    public class DevicePlugin : MarshalByRefObject,IMPlugin, IDisposable
    {
        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    lock (Devices)
                    {
                        // Walking a ToArray snapshot lets Remove change Devices without altering
                        // the sequence being enumerated.
                        foreach (Device d in Devices.ToArray())
                        {
                            d.Dispose();
                            Devices.Remove(d);
                        }
                    }
                }
                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }
        #endregion

        public DevicePlugin()
        {
            Devices = new DeviceCollection(this);
        }

        PluginContainer _Parent;
        public PluginContainer Parent
        {
            get
            {
                if (_Parent != null)
                    return _Parent;
                else
                {
                    // First throws if no registered container holds this instance; a found
                    // container is cached, so the search runs at most once after success.
                    _Parent = Global.Plugins.Where(p => p.Instance == this).First();
                    return _Parent;
                }
            }
        }

        public DataFlowDirection dataFlowDirection { get; set; }
        public DeviceCollection Devices { get; set; }
    }
}
