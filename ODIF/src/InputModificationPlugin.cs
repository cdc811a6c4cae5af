/*
 * Base for plugins that transform a mapped value. Callers push input through SetValue, which by
 * default stores it unchanged in Value. Value and DisplayData raise PropertyChanged when they
 * change, so bound views refresh. Each instance carries a Guid, either fresh or supplied when an
 * existing instance is rebuilt, plus its own settings group.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Newtonsoft.Json;
using System.ComponentModel;

namespace ODIF
{
    public class InputModificationPlugin : MarshalByRefObject, IMPlugin, IDisposable, INotifyPropertyChanged,instanceSettings
    {
        public Guid InstanceGuid { get; protected set; }

        string _DisplayData;
        [JsonIgnore]
        public string DisplayData //user defined property to be used for Input Modifiers on the Mapping list
        {
            get { return _DisplayData; }

            protected set
            {
                // A null current value always takes the assignment and raises the event, even when
                // the new value is also null.
                if (_DisplayData == null || _DisplayData != value)
                {
                    _DisplayData = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("DisplayData"));
                }
            }
        }

        dynamic _Value;
        [JsonIgnore]
        public object Value
        {
            get { return _Value; }
            set
            {
                // Uses object.Equals, so boxed values with equal content, such as two boxed 5s,
                // count as unchanged and raise no event.
                if (_Value == null || !Equals(_Value, value))
                {
                    _Value = value;
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("Value"));
                }
            }
        }

        public InputModificationPlugin()
        {
            InstanceGuid = Guid.NewGuid();
            _settings = new SettingGroup("plugin settings", "");

        }
        public InputModificationPlugin(Guid InstanceGuid)
        {
            this.InstanceGuid = InstanceGuid;
            _settings = new SettingGroup("plugin settings", "");
        }

        private SettingGroup _settings;
        [JsonIgnore]
        public SettingGroup settings
        {
            get
            {
                return this._settings;
            }
            set
            {
                this._settings = value;
            }
        }

        [JsonIgnore]
        public List<Type> InputType = new List<Type>();
        /// <summary>
        /// The JsonIgnore above applies only to InputType, so this public field is still serialized
        /// by Json.NET.
        /// </summary>
        public List<Type> OutputType = new List<Type>();

        /// <summary>
        /// Overrides can compute Value from the input instead of copying it, still going through
        /// the Value setter's change check.
        /// </summary>
        public virtual void SetValue(object inValue) { Value = inValue; }

        public event PropertyChangedEventHandler PropertyChanged;

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {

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
    }
}
