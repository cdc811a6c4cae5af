/*
 * Defines three mapping shapes: a serializable tree of typed nodes, a live mapping that pushes its
 * source channel's value to every connector in Mappings, and a flat source and destination pair
 * that is flagged when it is not a plain one-to-one link.
 */
using System.Collections.Generic;

namespace ODIF
{
    public class SerializableMappingObject
    {
        public string ObjectType { get; set; }
        public List<SerializableMappingObject> SubObjects { get; set; }

        public SerializableMappingObject()
        {
            SubObjects = new List<SerializableMappingObject>();
        }
    }

    public class Mapping
    {
        public DeviceChannel SourceChannel { get; set; }
        public System.Collections.Generic.ICollection<MappingConnector> Mappings { get; set; }

        #region Constructors

        public Mapping()
        {
            Mappings = new List<MappingConnector>();
        }

        /// <summary>
        /// Only this constructor subscribes to PropertyChanged, so a Mapping made with the
        /// parameterless constructor does not update when a channel is assigned later. Channel must
        /// be non-null, or the subscription throws.
        /// </summary>
        public Mapping(DeviceChannel Channel)
        {
            SourceChannel = Channel;
            Mappings = new List<MappingConnector>();
            SourceChannel.PropertyChanged += (s, e) => { UpdateValues(); };
        }

        #endregion Constructors

        #region Other

        /// <summary>
        /// Every connector gets the same current source value. A null SourceChannel skips every
        /// connector, and an empty Mappings does nothing.
        /// </summary>
        public void UpdateValues()
        {
            foreach (var connector in Mappings)
            {
                if (SourceChannel != null)
                    connector.SetValue(SourceChannel.Value);
            }
        }

        #endregion Other
    }

    public class BasicMapping
    {
        public DeviceChannel SourceChannel { get; set; }
        public DeviceChannel DestinationChannel { get; set; }
        public bool IsAdvanced { get; set; }

        /// <summary>
        /// All arguments are optional, so new BasicMapping() gives a non-advanced mapping with both
        /// channels null.
        /// </summary>
        public BasicMapping(bool isAdvanced = false, DeviceChannel source = null, DeviceChannel destination = null)
        {
            IsAdvanced = isAdvanced;
            SourceChannel = source;
            DestinationChannel = destination;
        }
    }
}
