using Newtonsoft.Json;
using ODIF.Localization;
using System.ComponentModel;

namespace ODIF
{
    /// <summary>
    ///  Contains Information about how to render a setting and the setting value.
    /// </summary>
    public class Setting : INotifyPropertyChanged
    {
        private bool _visible;
        private bool _enabled;
        private object _settingValue;

        /// <summary>
        ///  This is the name that is displayed in settings.
        /// </summary>
        [JsonIgnore]
        public string localizedName
        {
            get { return LocalizedStrings.Retreive(name); }
        }

        /// <summary>
        ///  This is the localized description/ sub text that is displayed in settings.
        /// </summary>
        [JsonIgnore]
        public string localizedDescription
        {
            get { return LocalizedStrings.Retreive(description); }
        }

        /// <summary>
        ///  This is the name that is displayed in settings.
        /// </summary>
        [JsonMergeKey]
        public string name { get; set; }

        /// <summary>
        ///  This is the description that is displayed in settings.
        /// </summary>
        [JsonIgnore]
        public string description { get; set; }

        /// <summary>
        ///  The visibility of the setting.
        /// </summary>
        [JsonIgnore]
        public bool visible
        {
            get { return _visible; }
            set
            {
                if (_visible != value)
                {
                    _visible = value;
                    if (this.PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("visible"));
                }
            }
        }

        /// <summary>
        ///  enabled
        /// </summary>
        [JsonIgnore]
        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled != value)
                {
                    _enabled = value;
                    if (this.PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("enabled"));
                }
            }
        }

        /// <summary>
        ///  restart required
        /// </summary>
        [JsonIgnore]
        public bool restartRequired { get; set; }

        /// <summary>
        ///  Description Visibility
        /// </summary>
        [JsonIgnore]
        public DescriptionVisibility descriptionVisibility { get; set; }

        /// <summary>
        ///  Configuration file. Each SettingControl type will require different configuration keys.
        /// </summary>
        [JsonIgnore]
        public System.Collections.Generic.Dictionary<string, dynamic> configuration { get; set; }

        /// <summary>
        ///  Setting Value
        /// </summary>
        [JsonProperty(ItemTypeNameHandling = TypeNameHandling.Objects)]
        public dynamic settingValue {
            get{ return _settingValue; }
            set
            {
                if (!(value is Newtonsoft.Json.Linq.JObject))
                if ((dynamic)_settingValue != (dynamic)value)
                {
                    _settingValue = value;
                    OnPropertyChanged("settingValue");
                }
            }
        }

        /// <summary>
        ///  Record the type of the setting value.
        /// </summary>
        [JsonIgnore]
        public SettingType settingType { get; set; }

        /// <summary>
        ///  Determine how this setting is displayed in the settings page.
        /// </summary>
        [JsonIgnore]
        public SettingControl settingControl { get; set; }

        /// <summary>
        ///  INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///  Setting Constructor
        /// </summary>
        /// <param name="Name">Name of the setting.</param>
        /// <param name="Description">The descriptive subtext of the setting.</param>
        /// <param name="SettingControl">The type of control used to render this setting.</param>
        /// <param name="settingType">The type of data this setting holds.</param>
        /// <param name="SettingValue">The data of this setting.</param>
        /// <param name="Visible">Determine the visibility of the setting.</param>
        /// <param name="Enabled">Determine if the setting is usable or editable</param>
        public Setting(string Name, string Description, SettingControl SettingControl, SettingType settingType, object SettingValue, bool Visible = true, bool Enabled = true)
        {
            name = Name;
            description = Description;
            settingControl = SettingControl;
            this.settingType = settingType;
            settingValue = SettingValue;
            visible = Visible;
            enabled = Enabled;
            restartRequired = false;
            descriptionVisibility = DescriptionVisibility.SubText;
            configuration = new System.Collections.Generic.Dictionary<string, dynamic>();

            //add strings to dictionaries
            LocalizedStrings.Add(Name);
            LocalizedStrings.Add(Description);
        }

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                propertyChanged(this, e);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public bool ShouldSerializeManager()
        {
            if (settingControl == SettingControl.Button || settingType == SettingType.UIElement)
                return false;
            return true;
        }
    }
}
