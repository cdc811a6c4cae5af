/*
 * Describes one entry of a menu tree for data binding. Text and tooltip are kept as keys and
 * looked up through LocalizedStrings on each read, and child entries sit in Items. A click can
 * arrive through Click, as an ordinary event handler, or through ClickCommand, a RelayCommand
 * created on first use that passes its parameter on as the sender. Both paths end in the Clicked
 * delegate if one is set. Only the Icon setter raises PropertyChanged; setting Text, Tooltip or
 * Enabled sends no notification.
 */
using ODIF.Localization;
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media;

namespace ODIF
{
    public class ApplicationMenuItem : INotifyPropertyChanged
    {
        #region Variables

        private String _Text;
        private String _Tooltip;
        private ImageSource _Icon;
        private ICommand _ClickCommand;
        #endregion


        #region Properties

        public ImageSource Icon
        {
            get
            {
                return _Icon;
            }
            set
            {
                _Icon = value;

                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Icon"));
            }
        }

        public String Text
        {
            get
            {
                // Passes the stored key through LocalizedStrings.Retreive on every read, so the
                // getter can return something other than what the setter was given.
                return Localization.LocalizedStrings.Retreive(_Text);
            }
            set
            {
                _Text = value;
            }
        }

        public String Tooltip
        {
            get
            {
                return Localization.LocalizedStrings.Retreive(_Tooltip);
            }
            set
            {
                _Tooltip = value;
            }
        }

        public Boolean Enabled { get; set; }

        #endregion

        #region Declarations

        public System.Collections.ObjectModel.ObservableCollection<ApplicationMenuItem> Items { get; set; }

        public EventHandler Clicked { get; set; }

        public void Click(Object sender, EventArgs e)
        {
            if (Clicked != null)
            {
                Clicked(sender, e);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Construction
        public ApplicationMenuItem(String Text, String Tooltop = "")
        {
            _Text = Text;
            _Tooltip = Tooltop;

            // Both keys are registered with LocalizedStrings only here; the Text and Tooltip
            // setters do not register the values they are given.
            Localization.LocalizedStrings.Add(Text);
            Localization.LocalizedStrings.Add(Tooltop);

            Items = new System.Collections.ObjectModel.ObservableCollection<ApplicationMenuItem>();
        }
        #endregion

        public ICommand ClickCommand
        {
            get
            {
                if (_ClickCommand == null)
                {
                    // Created on first read and then reused, so every binding shares one command;
                    // the command parameter becomes the sender passed to Clicked.
                    _ClickCommand = new RelayCommand(param => Click(param, EventArgs.Empty));
                }


                return _ClickCommand;
            }
        }

    }

}
