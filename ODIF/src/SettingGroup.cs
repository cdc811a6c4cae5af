/*
 * Models one node of a settings tree: a named group that holds child groups and settings in
 * observable collections, with visible and enabled flags that notify on change. The constructor
 * reads the caller's type from the stack to build fullname, creates the empty collections and
 * switches both flags on. It also registers name and description with LocalizedStrings, which the
 * localized getters read back. Only name and the two collections reach JSON; the other properties
 * are ignored.
 */
namespace ODIF
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Reflection;

    using Newtonsoft.Json;

    using ODIF.Extensions;
    using ODIF.Localization;

    /// <summary>
    /// Groups settings into a hierarchical model.
    /// </summary>
    public class SettingGroup : INotifyPropertyChanged
    {
        #region Events

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Variables

        private bool _visible = false;
        private bool _enabled = false;

        #endregion Variables

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingGroup"/> class.
        /// </summary>
        /// <param name="Name">The name.</param>
        /// <param name="Description">The description.</param>
        public SettingGroup(string Name, string Description)
        {
            // Any exception skips the remaining steps silently. A failure before the collections
            // are created leaves groups and settings null, and visible and enabled false.
            try
            {
                // StackFrame(1) skips this constructor's own frame, so fullname is prefixed with
                // the full name of the type whose method called new SettingGroup, not with
                // SettingGroup itself.
                StackFrame frame = new StackFrame(1);
                var method = frame.GetMethod();

                Type type = method.DeclaringType;

                this.name = Name;
                this.fullname = type.FullName + "." + this.name.toSafeFileName();
                this.description = Description;

                groups = new ObservableCollection<SettingGroup>();
                settings = new ObservableCollection<Setting>();

                // Assigned through the setters, so each flag flips from false and raises
                // PropertyChanged, though no handler can be attached yet.
                this.visible = true;
                this.enabled = true;

                // Registering both strings here is what lets localizedName and
                // localizedDescription find them through Retreive later.
                LocalizedStrings.Add(Name);
                LocalizedStrings.Add(Description);
            }
            catch
            {
            }
        }

        #endregion Constructors

        #region Getters & Setters
        /// <summary>
        /// The only scalar property Json.NET writes. fullname and description come from the
        /// constructor alone and are not restored from JSON.
        /// </summary>
        [JsonMergeKey]
        public string name { get; set; }

        [JsonIgnore]
        public string localizedName
        {
            get
            {
                return LocalizedStrings.Retreive(name);
            }
        }

        [JsonIgnore]
        public string localizedDescription
        {
            get
            {
                return LocalizedStrings.Retreive(description);
            }
        }

        [JsonIgnore]
        public string fullname { get; private set; }

        [JsonIgnore]
        public string description { get; set; }

        [JsonIgnore]
        public bool visible
        {
            get
            {
                return this._visible;
            }
            // PropertyChanged is raised only when the value actually changes; assigning the
            // current value does nothing.
            set
            {
                if (this._visible != value)
                {
                    this._visible = value;
                    if (this.PropertyChanged != null)
                    {
                        this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.visible)));
                    }
                }
            }
        }

        [JsonIgnore]
        public bool enabled
        {
            get
            {
                return this._enabled;
            }
            set
            {
                if (this._enabled != value)
                {
                    this._enabled = value;
                    if (this.PropertyChanged != null)
                    {
                        this.PropertyChanged(this, new PropertyChangedEventArgs(nameof(this.enabled)));
                    }
                }
            }
        }

        [JsonIgnore]
        public int childDepth
        {
            get
            {
                return this.getDepth();
            }
        }

        public ObservableCollection<SettingGroup> groups { get; set; }

        public ObservableCollection<Setting> settings { get; set; }

        #endregion Getters & Setters
    }
}
