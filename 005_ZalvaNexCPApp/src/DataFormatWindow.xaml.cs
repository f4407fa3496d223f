/*
 * A dialog for choosing how data is formatted: a first separator (tab or space), a second
 * separator (none, comma or space) and whether time is included. Each choice is a property that
 * lazily loads its stored value from the user's lottery settings under the "DataFormatWindow"
 * node, falling back to a default. The constructor shows the stored values on the controls first
 * and only then attaches the change handlers. From then on each handler assigns its property,
 * whose setter writes the new value to the settings straight away. OK and Cancel only set
 * DialogResult, so Cancel does not undo choices already written.
 */
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// DataFormatWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DataFormatWindow : RGBWindow
    {
        /// <summary>
        /// Settings node under which all three values are read and written.
        /// </summary>
        private const string SETTINGNODE = "DataFormatWindow";

        public DataFormatWindow()
        {
            InitializeComponent();

            // Any stored value other than a single space, including the default tab, selects the
            // Tab button.
            var split1 = Split1;
            switch (split1)
            {
                case " ":
                    RadioButton_S1_Space.IsChecked = true;
                    break;
                default:
                    RadioButton_S1_Tab.IsChecked = true;
                    break;
            }

            // Empty string selects Empty, "," selects comma, and any other value such as ";" falls
            // back to Space.
            switch (Split2)
            {
                case "":
                    RadioButton_S2_Empty.IsChecked = true;
                    break;
                case ",":
                    RadioButton_S2_Douhao.IsChecked = true;
                    break;
                default:
                    RadioButton_S2_Space.IsChecked = true;
                    break;
            }

            CheckBox_ContainTime.IsChecked = ContainTime;


            // Handlers are attached only after the initial IsChecked assignments, so showing
            // stored values fires no setter. Otherwise a stored ";" shown as Space would be
            // rewritten as " " just by opening the dialog.
            RadioButton_S1_Space.Checked += new System.Windows.RoutedEventHandler(RadioButton_S1_Space_Checked);
            RadioButton_S1_Tab.Checked += new System.Windows.RoutedEventHandler(RadioButton_S1_Tab_Checked);

            RadioButton_S2_Space.Checked += new System.Windows.RoutedEventHandler(RadioButton_S2_Space_Checked);
            RadioButton_S2_Douhao.Checked += new System.Windows.RoutedEventHandler(RadioButton_S2_Douhao_Checked);
            RadioButton_S2_Empty.Checked += new System.Windows.RoutedEventHandler(RadioButton_S2_Empty_Checked);

            CheckBox_ContainTime.Checked += new System.Windows.RoutedEventHandler(CheckBox_ContainTime_Checked);
            CheckBox_ContainTime.Unchecked += new System.Windows.RoutedEventHandler(CheckBox_ContainTime_Unchecked);


        }



        /// <summary>
        /// Null means not loaded yet; the getter reads the setting once and caches it.
        /// </summary>
        private string _split1 = null;
        public string Split1
        {
            get
            {
                if (_split1 == null)
                {
                    // Defaults to a tab when the setting is absent.
                    _split1 = LotteryApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("Split1", "\t", SETTINGNODE);
                }
                return _split1;
            }
            private set
            {
                // Equal values return early, so re-checking the current option writes nothing.
                if (_split1 == value)
                {
                    return;
                }
                _split1 = value;
                LotteryApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("Split1", value, SETTINGNODE);
            }
        }



        /// <summary>
        /// Null means not loaded yet; the empty string is a real choice, so it cannot mark
        /// "unloaded".
        /// </summary>
        private string _split2 = null;
        public string Split2
        {
            get
            {
                if (_split2 == null)
                {
                    // Defaults to a single space when the setting is absent.
                    _split2 = LotteryApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("Split2", " ", SETTINGNODE);
                }
                return _split2;
            }
            private set
            {
                if (_split2 == value)
                {
                    return;
                }
                _split2 = value;
                LotteryApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("Split2", value, SETTINGNODE);
            }
        }

         

        /// <summary>
        /// Nullable so that "not loaded" is distinct from a stored false.
        /// </summary>
        private bool? _containTime = null;
        public bool ContainTime
        {
            get
            {
                if (!_containTime.HasValue)
                {
                    _containTime = LotteryApp.CurApp.CurClient.UserLotterySettings.GetAttributeValue("ContainTime", false, SETTINGNODE);
                }
                return _containTime.Value;
            }
            private set
            {
                if (_containTime == value)
                {
                    return;
                }
                _containTime = value;
                // The bool is stored as its text form, "True" or "False".
                LotteryApp.CurApp.CurClient.UserLotterySettings.SetAttributeValue("ContainTime", value.ToString(), SETTINGNODE);
            }
        }

        /// <summary>
        /// Each handler maps one button to a literal separator, matching the values the constructor
        /// tests.
        /// </summary>
        private void RadioButton_S2_Empty_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Split2 = "";
        }

        private void RadioButton_S2_Douhao_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Split2 = ",";
        }

        private void RadioButton_S2_Space_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Split2 = " ";
        }

        private void RadioButton_S1_Tab_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Split1 = "\t";
        }

        private void RadioButton_S1_Space_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Split1 = " ";
        }


        /// <summary>
        /// Unchecked and Checked together keep ContainTime in step with the box in both directions.
        /// </summary>
        private void CheckBox_ContainTime_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.ContainTime = false;
        }

        private void CheckBox_ContainTime_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            this.ContainTime = true;
        }

        /// <summary>
        /// Only sets DialogResult; the values have already been saved by the setters.
        /// </summary>
        private void Button_OK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void Button_Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
