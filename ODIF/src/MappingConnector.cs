using System;
using System.Collections.Generic;
using System.Linq;

namespace ODIF
{
    /// <summary>
    /// Passes a value on to its target channels (Mappings) and nested connectors (Connectors).
    /// With a Plugin, the value goes through the connector's own instance of that modification
    /// plugin first, and the instance's Value is passed on whenever it changes.
    /// </summary>
    public class MappingConnector
    {
        private PluginContainer _Plugin;
        private Guid _InstanceGuid = Guid.NewGuid();

        public AsyncObservableCollection<DeviceChannel> Mappings { get; set; } = new AsyncObservableCollection<DeviceChannel>();

        public AsyncObservableCollection<MappingConnector> Connectors { get; set; } = new AsyncObservableCollection<MappingConnector>();

        public PluginContainer Plugin
        {
            get { return _Plugin; }
            set
            {
                _Plugin = value;
                Instance = value == null ? null : (InputModificationPlugin)Activator.CreateInstance(value.PluginClassType);
                if (Instance != null)
                    Instance.PropertyChanged += (s, e) => { if (e.PropertyName == "Value") passOn(Instance.Value); };
            }
        }

        public InputModificationPlugin Instance { get; private set; }

        public Guid InstanceGuid
        {
            get { return Instance != null ? Instance.InstanceGuid : _InstanceGuid; }
        }

        public void SetValue(dynamic value)
        {
            if (Instance != null)
                Instance.SetValue(value);
            else
                passOn(value);
        }

        private void passOn(dynamic value)
        {
            foreach (DeviceChannel channel in Mappings.ToList())
                channel.Value = value;
            foreach (MappingConnector connector in Connectors.ToList())
                connector.SetValue(value);
        }
    }

    /// <summary>
    /// The first connector of a mapping: sends its source channel's value through whenever it
    /// changes, while the connector is in Global.Mappings.
    /// </summary>
    public class InitialMappingConnector : MappingConnector
    {
        public DeviceChannel SourceChannel { get; private set; }

        public InitialMappingConnector()
        {
        }

        public InitialMappingConnector(DeviceChannel source)
        {
            SourceChannel = source;
            SourceChannel.PropertyChanged += (s, e) => { if (e.PropertyName == "Value" && Global.Mappings.Contains(this)) SetValue(SourceChannel.Value); };
        }
    }

    /// <summary>
    /// A connector tree as saved: nested connectors and the hash paths of the target channels.
    /// </summary>
    public class SerializableMappingConnector
    {
        public List<SerializableMappingConnector> Connectors { get; set; }
        public List<string> Mappings { get; set; }
    }
}
