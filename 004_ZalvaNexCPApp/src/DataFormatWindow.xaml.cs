/*
 * Lets the user pick two separator strings and a time flag, each loaded lazily from the user
 * lottery settings and written straight back under a node named after this class. The constructor
 * reads the stored values to check the matching radio buttons and check box. Only then does it
 * attach handlers, so later clicks reach the private setters. OK and Cancel only set DialogResult.
 */
using System.Windows;
using System.Windows.Controls;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    public partial class DataFormatWindow : RGBRibbonWindow
    {
        /// <summary>
        /// Every key below is read and written under this node, so renaming the class moves the
        /// settings to a new node and previously stored values are no longer found.
        /// </summary>
        private const string SETTINGNODE = nameof(DataFormatWindow);

        private string _split1;

        public string Split1
        {
            get
            {
                // A null field means the setting has not been read yet; the first get fetches it
                // with a tab as the default, and later gets reuse the cached string.
                if (_split1 == null)
                {
                    _split1 = CoreClient.Current.UserLotterySettings.GetAttributeValue("Split1", "\t", SETTINGNODE);
                }
                return _split1;
            }
            private set
            {
                // Equal values skip the settings write; a new value is saved at once, so it stays
                // saved even if the dialog is then cancelled.
                if (_split1 == value) return;

                _split1 = value;
                CoreClient.Current.UserLotterySettings.SetAttributeValue("Split1", value, SETTINGNODE);
            }
        }

        private string _split2;

        public string Split2
        {
            get
            {
                // Same lazy read as Split1, but a single space is the default.
                if (_split2 == null)
                {
                    _split2 = CoreClient.Current.UserLotterySettings.GetAttributeValue("Split2", " ", SETTINGNODE);
                }
                return _split2;
            }
            private set
            {
                if (_split2 == value) return;

                _split2 = value;
                CoreClient.Current.UserLotterySettings.SetAttributeValue("Split2", value, SETTINGNODE);
            }
        }

        /// <summary>
        /// Nullable so that null can mark a value not yet read, which a plain bool could not
        /// express.
        /// </summary>
        private bool? _containTime;

        public bool ContainTime
        {
            get
            {
                if (_containTime == null)
                {
                    _containTime = CoreClient.Current.UserLotterySettings.GetAttributeValue("ContainTime", false, SETTINGNODE);
                }
                return _containTime.Value;
            }
            private set
            {
                if (_containTime == value) return;
                _containTime = value;
                // The flag is saved in its string form, True or False.
                CoreClient.Current.UserLotterySettings.SetAttributeValue("ContainTime", value.ToString(), SETTINGNODE);
            }
        }

        #region ctor xaml

        public DataFormatWindow() : base()
        {
            this.InitializeComponent();

            var s = this.Split1;
            // Only a single space selects the space button; any other stored value, tab or not,
            // checks the tab button.
            switch (s)
            {
                case " ":
                    this.RadioButton_S1_Space.IsChecked = true;
                    break;
                default:
                    this.RadioButton_S1_Tab.IsChecked = true;
                    break;
            }

            // An empty string and a comma each have their own button; every other value, including
            // the default space, checks the space button.
            switch (this.Split2)
            {
                case "":
                    this.RadioButton_S2_Empty.IsChecked = true;
                    break;

                case ",":
                    this.RadioButton_S2_Douhao.IsChecked = true;
                    break;

                default:
                    this.RadioButton_S2_Space.IsChecked = true;
                    break;
            }

            this.CheckBox_ContainTime.IsChecked = this.ContainTime;

            // Handlers are attached only after the initial states are set, so setup does not fire
            // them; otherwise a stored Split1 of, say, a semicolon would check the tab button and
            // overwrite the setting with a tab.
            this.RadioButton_S1_Space.Checked += this.RadioButton_S1_Space_Checked;
            this.RadioButton_S1_Tab.Checked += this.RadioButton_S1_Tab_Checked;

            this.RadioButton_S2_Space.Checked += this.RadioButton_S2_Space_Checked;
            this.RadioButton_S2_Douhao.Checked += this.RadioButton_S2_Douhao_Checked;
            this.RadioButton_S2_Empty.Checked += this.RadioButton_S2_Empty_Checked;

            this.CheckBox_ContainTime.Checked += this.CheckBox_ContainTime_Checked;
            this.CheckBox_ContainTime.Unchecked += this.CheckBox_ContainTime_Unchecked;
        }

        private void RadioButton_S2_Empty_Checked(object sender, RoutedEventArgs e)
        {
            this.Split2 = "";
        }

        private void RadioButton_S2_Douhao_Checked(object sender, RoutedEventArgs e)
        {
            this.Split2 = ",";
        }

        private void RadioButton_S2_Space_Checked(object sender, RoutedEventArgs e)
        {
            this.Split2 = " ";
        }

        private void RadioButton_S1_Tab_Checked(object sender, RoutedEventArgs e)
        {
            this.Split1 = "\t";
        }

        private void RadioButton_S1_Space_Checked(object sender, RoutedEventArgs e)
        {
            this.Split1 = " ";
        }

        private void CheckBox_ContainTime_Unchecked(object sender, RoutedEventArgs e)
        {
            this.ContainTime = false;
        }

        private void CheckBox_ContainTime_Checked(object sender, RoutedEventArgs e)
        {
            this.ContainTime = true;
        }

        /// <summary>
        /// On a window opened with ShowDialog, setting DialogResult closes it and hands this value
        /// to the caller; the choices were already saved by the handlers.
        /// </summary>
        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        #endregion
    }
}
