/*
 * A channel is one named value of a device, held as dynamic so that subclasses can store bools,
 * numbers or byte arrays. Writes to Value raise PropertyChanged only when the value changes, and
 * an exception during a write is stored in MappingException and not passed on. The parent device
 * and reference handle are not kept on the channel; they are looked up in the global ParentStore
 * and InverseHashes tables. Each instance subscribes to Global.Mappings and recomputes IsInUse by
 * scanning all mappings whenever that collection changes.
 */
using ODIF.Extensions;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ODIF
{
    [JsonObject(IsReference = true, ItemTypeNameHandling = TypeNameHandling.All)]
    public class DeviceChannel : INotifyPropertyChanged, IReferenceable
    {
        private Exception _MappingException;
        /// <summary>
        /// Subclasses in this assembly assign this field directly in constructors to set a starting
        /// value without raising PropertyChanged.
        /// </summary>
        internal dynamic _Value;
        private string _referenceHandle;
        private bool _IsInUse = false;

        #region Properties - Overrideable - JsonIgnoreAttribute
        [JsonIgnore]
        public Exception MappingException
        {
            get { return _MappingException; }
            protected set { _MappingException = value; OnPropertyChanged("MappingException"); }
        }

        [JsonIgnore]
        public string ChannelName { get; set; } //Defines the name of the Channel
        [JsonIgnore]
        public string ChannelDescription { get; set; } //Defines a long description
        [JsonIgnore]
        public virtual dynamic Value
        {
            get { 
                return _Value;
            }
            set {
                try
                {
                    // With dynamic operands, != is resolved at run time. It compares references
                    // for arrays, and it throws for operand types that have no such operator, for
                    // example bool against double. The catch turns that, or an exception from a
                    // PropertyChanged handler, into a MappingException.
                    if (value != _Value)
                    {
                        _Value = value;
                        OnPropertyChanged("Value");
                   }
                }
                catch (Exception exp)
                {
                    // The old value is kept, and the error stays until ResetError clears it.
                    this.MappingException = new Exception("Mapping type mismatch. Try using a plugin or converter.");
                }
            }
            }
        [JsonIgnore]
        public System.Windows.Media.ImageSource ChannelIcon { get; set; } //Can be a custom or builtin icon

        [JsonIgnore]
        public Device Parent
        {
            get
            {
                // Read from Global.ParentStore, which DeviceChannelCollection.Add fills when the
                // channel joins a device.
                return Global.ParentStore.GetOrDefault(this);
            }
        }

        [JsonMergeKey]
        public string referenceHandle { get {

                // The getter ignores _referenceHandle and reads the handle from
                // Global.InverseHashes, so a value assigned through the setter is stored but not
                // returned.
                return Global.InverseHashes.GetOrNull(this);
            } set { _referenceHandle = value; } }
        [JsonIgnore]
        public DataFlowDirection dataFlowDirection { get; set; }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region Constructors and Deconstructors
        public DeviceChannel()
        {
            // Refreshes IsInUse on every change to the global mappings collection.
            Global.Mappings.CollectionChanged += Mappings_CollectionChanged;
        }

        public DeviceChannel(string channelName, DataFlowDirection dataFlowDirection, string channelDescription = "", ImageSource icon = null)
        {
            ChannelName = channelName;
            ChannelDescription = channelDescription;
            ChannelIcon = icon;
            this.dataFlowDirection = dataFlowDirection;
            Global.Mappings.CollectionChanged += Mappings_CollectionChanged;
        }
        #endregion

        #region Delegats and Events

        private void Mappings_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            checkIsInUse();
        }
        
        /// <summary>
        /// Writes the field directly, with no change test, no PropertyChanged and no
        /// MappingException.
        /// </summary>
        public void SetValueDescretely(dynamic value)
        {
            this._Value = value;
        }
        #endregion

        #region Overrides
        public override string ToString()
        {
            // The text form is the same lookup that referenceHandle uses.
            return Global.InverseHashes.GetOrNull(this);

        }
        #endregion

        #region Events


        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }

        public void ResetError()
        {
            // Clears the field directly, then notifies so that bound views drop the error.
            _MappingException = null;

            OnPropertyChanged("MappingException");
        }

        protected void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region property IsInUse
        /// <summary>
        /// Indicates if this channel is referenced in one or more mappings
        /// </summary>
        public bool IsInUse
        {
            get
            {
                return _IsInUse;
            }

            private set
            {
                // Notifies only on an actual change, so repeated rechecks that give the same
                // result send nothing.
                if(value != _IsInUse)
                {
                    _IsInUse = value;
                    OnPropertyChanged("IsInUse");
                }
            }
        }

        /// <summary>
        /// Updates IsInUse to indicate if this channel is part of a mapping.
        /// </summary>
        internal void checkIsInUse()
        {
            // First pass: the channel is in use when it is the source of a mapping that has a
            // plugin, or at least one entry in Mappings, or at least one connector. Being the
            // source of an otherwise empty mapping does not count.
            if(Global.Mappings.Where(m =>
            {
                if (m.SourceChannel == this && (m.Plugin != null || (m.Mappings != null && m.Mappings.Count > 0) || (m.Connectors != null && m.Connectors.Count > 0)))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }).Count() > 0)
            {
                IsInUse = true;
                return;
            }

            // Second pass: the channel is in use if it appears in any mapping's Mappings list or
            // in that of a nested connector.
            foreach (var i in Global.Mappings)
                    {
                        if (recursiveMappingCheck(i) > 0)
                        {
                            IsInUse = true;
                            return;
                        }
                    }
            // Reached only when neither pass found a use.
            IsInUse = false;
        }

        /// <summary>
        /// Check if the specified mapping uses this channel
        /// </summary>
        /// <param name="mapping"></param>
        /// <returns></returns>
        private int recursiveMappingCheck(MappingConnector mapping)
        {
            // Counts entries equal to this channel, at this level and in every nested connector. A
            // missing Mappings or Connectors list counts as empty, as in the first pass.
            return (mapping.Mappings?.Where(m => m == this).Count() ?? 0) + (mapping.Connectors?.Sum(c => recursiveMappingCheck(c)) ?? 0);
        }
        #endregion

    }
}
