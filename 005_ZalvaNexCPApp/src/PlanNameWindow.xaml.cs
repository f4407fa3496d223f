/*
 * Lets the user give each data plan a mapped name in a grid and saves the mappings on OK. The
 * constructor builds one PlanNameMap per plan from NormManager and fills each MapName from
 * PlanQunFaFormatManager's existing map. Rows are bound to the grid once the window has loaded. OK
 * writes the non-blank rows back as one string; Cancel saves nothing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// PlanNameWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PlanNameWindow : RGBWindow
    {
        public List<PlanNameMap> Data { get; private set; }
        public PlanNameWindow()
        {
            InitializeComponent();

            var vItems = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.GetPlanMapNames();
            // Plans are ordered with PlanComparer.Default and every row starts with an empty
            // mapped name, so plans with no stored mapping show blank.
            Data = CoreApp.CurApp.CurClient.NormManager.GetDataPlanList().OrderBy(y => y, PlanComparer.Default).Select((x) => new PlanNameMap(x.Name, "")).ToList();
            foreach (var item in Data)
            {
                // Only plans whose name is a key in the stored map get a value; the rest keep "".
                if (vItems.ContainsKey(item.Name))
                    item.MapName = vItems[item.Name];
            }

            Loaded += DataViewWindow_Loaded;
        }

        void DataViewWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid edits the same PlanNameMap objects held in Data, so the OK handler sees the
            // user's edits through Data.
            DataGrid_Main.ItemsSource = Data;
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // Rows with a null, empty or whitespace MapName are dropped, so clearing a cell
            // removes that mapping from the saved string.
            var vNewStr = Data.Where(x => !string.IsNullOrWhiteSpace(x.MapName)).ToSplitString(";");
            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.PlanMapNamesData = vNewStr;
            this.DialogResult = true;
        }
    }

    public class PlanNameMap : ZalvaNex.Controls.Primitives.NotifyPropertyChangedObject
    {
        private string _name = "";
        private string _mapName = "";

        public PlanNameMap()
        {
        }

        public PlanNameMap(string name, string mapName)
        {
            this.Name = name;
            this.MapName = mapName;
        }

        public string Name
        {
            get { return _name; }
            set
            {
                // Skipping equal values avoids raising a change notification when nothing changed.
                if (_name == value)
                    return;

                _name = value;
                OnPropertyChanged("Name");
            }
        }
        public string MapName
        {
            get { return _mapName; }
            set
            {
                if (_mapName == value)
                    return;

                _mapName = value;
                OnPropertyChanged("MapName");
            }
        }

        /// <summary>
        /// Gives "Name,MapName"; a plan "A" mapped to "B" gives "A,B".
        /// </summary>
        public override string ToString()
        {
            return Name + "," + MapName;
        }
    }
}
