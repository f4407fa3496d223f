/*
 * Edits analysis reports, each an ordered list of norms, and saves or deletes them through
 * NormManager. On first load the working norm list is bound to ListBox_ReportNorms, and the saved
 * reports and a folder tree of available norms are loaded later on the UI thread. Clicking a norm
 * in the tree adds it to the working list. Selecting a saved report replaces the working list with
 * a copy of that report's norms. The move buttons reorder the list, and each item's command
 * removes it. Save asks for a name and stores the working list, in its shown order, as a new
 * report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using ZalvaNex;
using System.Collections.ObjectModel;
using ZalvaNex.Controls;
using ZalvaNex.Controls.DataModel;
using System.ComponentModel;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// FXFAEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FXFAEditWindow : RGBRibbonWindow
    {
        /// <summary>
        /// Loaded can fire more than once, so this flag makes the setup run only the first time.
        /// </summary>
        private bool _isLoaded = false;
        /// <summary>
        /// Working list of norms shown in ListBox_ReportNorms; each item's Header is a ReportNorm,
        /// and this order is the order Save writes.
        /// </summary>
        private ObservableCollection<ListItemModel> _reportNormModels;
        List<LotteryReport> _reports;
        /// <summary>
        /// Copy of the report last picked in ListBox_ReportList; Delete uses its Name and clears it
        /// after a successful delete.
        /// </summary>
        LotteryReport _currentReport;
        List<LotteryDataNorm> _normList;
        /// <summary>
        /// Maps each norm group key to a view over that group's norms; each view is the ItemsSource
        /// of one folder node.
        /// </summary>
        Dictionary<string, ICollectionView> _groupNormView;

        public FXFAEditWindow()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(NormEditPage_Loaded);
        }

        void NormEditPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isLoaded)
                return;

            _isLoaded = true;

            _reportNormModels = new ObservableCollection<ListItemModel>();
            ListBox_ReportNorms.ItemsSource = _reportNormModels;

            // Loading is queued on the dispatcher, so this handler returns first and the reports
            // and norm tree are filled afterwards on the UI thread.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadConfig();                
            }));
        }

        private void LoadConfig()
        {
            LoadReports();
            LoadCodeList();
        }

        private void LoadCodeList()
        {
            _normList = CoreClient.Current.NormManager.GetDataNormsForCurrentPlayType();

            _groupNormView = new Dictionary<string, ICollectionView>();

            // Clearing first means a second call rebuilds the folders instead of adding
            // duplicates.
            ListBox_CodeList.Items.Clear();
            foreach (var g in _normList.GroupBy(x => x.Group))
            {
                
                RGBTreeViewItem item = new RGBTreeViewItem();
                // The non-null Tag marks folder nodes, so the click handler ignores them and only
                // reacts to norm leaves.
                item.Tag = "Folder";
                item.Header = g.Key;
                // The view wraps a list copy of the group, so it does not change if _normList is
                // replaced later.
                _groupNormView.Add(g.Key, CollectionViewSource.GetDefaultView(g.ToList()));

                item.BindGlobalResource(RGBTreeViewItem.HeaderTemplateProperty, "FolderTemplate");
                item.BindGlobalResource(RGBTreeViewItem.ItemContainerStyleProperty, "ClickRGBTreeViewItem");
                item.BindGlobalResource(RGBTreeViewItem.ItemTemplateProperty, "CodeTemplate");
                item.ItemsSource = _groupNormView[g.Key];
               

                ListBox_CodeList.Items.Add(item);
            }
        }

        private void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            Save();
        }

        private void Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            Delete();
        }

        /// <summary>
        /// Returns true only after SaveReport is called. A negative service state opens the
        /// purchase window instead. A CheckReportName result of -2 blocks the save with a warning.
        /// A result of -3 continues only if the user presses OK.
        /// </summary>
        private bool Save(string name)
        {
            if (CoreClient.Current.ServiceState < 0)
            {
                ServiceBuyWindow f = new ServiceBuyWindow();
                f.Owner = Window.GetWindow(this);
                f.ShowDialog();
                return false;
            }

            var result = CoreClient.Current.NormManager.CheckReportName(name);
            if (result.Result == -2)
            {
                RGBMessageBox.Show(result.Remarks, "信息提示", null, RGBMesType.Warn, RGBMesButtons.OK);
                return false;
            }

            if (result.Result == -3)
            {
                if (RGBMessageBox.Show(result.Remarks, "信息提示", null, RGBMesType.Error, RGBMesButtons.OKCancel) != RGBMesResult.OK)
                    return false;
            }

            LotteryReport report = new LotteryReport();
            report.Name = name;
            // Norms keep the working list order; for example, after moving the third item up it is
            // saved second.
            report.Norms = new List<ReportNorm>(_reportNormModels.Select(x => x.Header as ReportNorm));
            CoreClient.Current.NormManager.SaveReport(report, true);
            return true;
        }

        private void Save()
        {
            // A blank or whitespace name, including a cancelled prompt, ends the save silently.
            string name = AskTextWindow.Show("输入分析方案名称", "", "", null, this);
            if (string.IsNullOrWhiteSpace(name))
                return;

            if (Save(name))
            {
                LoadReports();
                // Selecting the saved report raises SelectionChanged, which reloads the working
                // list from a fresh copy and sets _currentReport. If the name is not found,
                // FirstOrDefault gives null and that handler does nothing.
                ListBox_ReportList.SelectedItem = _reports.FirstOrDefault(x => x.Name == name);
            }
        }

        private void Delete()
        {
            if (CoreClient.Current.ServiceState < 0)
            {
                ServiceBuyWindow f = new ServiceBuyWindow();
                f.Owner = Window.GetWindow(this);
                f.ShowDialog();
                return;
            }

            if (_currentReport == null)
            {
                RGBMessageBox.Show("请先选择要删除的分析方案！", "信息提示", null, RGBMesType.Info, RGBMesButtons.OK);
                return;
            }

            if (RGBMessageBox.Show("确定要删除分析方案《" + _currentReport.Name + "》吗？", "信息提示", null, RGBMesType.Ask, RGBMesButtons.OKCancel)
                != RGBMesResult.OK)
                return;

            var result = CoreClient.Current.NormManager.DeleteReport(_currentReport.Name);
            // A result of 1 counts as success and is shown as a success message; any other value
            // is shown as a warning.
            RGBMessageBox.Show(result.Remarks, "信息提示", null, result.Result == 1 ? RGBMesType.Success : RGBMesType.Warn, RGBMesButtons.OK);

            if (result.Result == 1)
            {
                LoadReports();
                // The working list is left as it was; only the current report is cleared, so a
                // second Delete asks the user to pick a report first.
                _currentReport = null;
            }
        }

        /// <summary>
        /// Wraps a norm in a list item whose command removes it, appends it to the working list and
        /// returns it so the caller can select it.
        /// </summary>
        private ListItemModel AddReportNorm(ReportNorm norm)
        {
            ListItemModel item = new ListItemModel() { IconVisibility = System.Windows.Visibility.Visible, Icon = "/ZalvaNex.CP.App.Style;Component/Images/Compute.png" };
            item.Header = norm;
            item.Discription = norm.Norm.Tip;
            item.CanExecuteCommand = true;
            item.Command = new ActionCommand(CallDeleteCommand, null);

            _reportNormModels.Add(item);
            return item;
        }

        private void CallDeleteCommand(object p)
        {
            // Removal depends on the command parameter being the ListItemModel itself; any other
            // parameter is ignored.
            ListItemModel item = p as ListItemModel;
            if (item == null)
                return;

            _reportNormModels.Remove(item);
        }

        private void ApplyCurrentReport(LotteryReport report)
        {
            // Working on a clone means _currentReport and the listed ReportNorm objects are not
            // the instances held in _reports.
            report = report.Clone();
            _reportNormModels.Clear();
            _currentReport = report;
            foreach (var norm in _currentReport.Norms)
            {
                AddReportNorm(norm);
            }
        }

        private void LoadReports()
        {
            _reports = CoreClient.Current.NormManager.GetDataReports();
            ListBox_ReportList.ItemsSource = _reports;
        }

        private void ListBox_CodeList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var ele = e.OriginalSource as UIElement;
            if (ele == null)
                return;

            // The click may land on any element inside a tree item, so the handler walks up to the
            // nearest TreeViewItem that contains it.
            var item = ele.FindFirstParentByType(typeof(TreeViewItem)) as TreeViewItem;
            if (item == null)
                return;

            if (item.Tag != null)
                return;

            if (item.Header == null)
                return;

            LotteryDataNorm norm = item.Header as LotteryDataNorm;
            if (norm == null)
                return;

            // Duplicates are found by reference equality on Norm; clicking a norm already in the
            // list only selects and scrolls to it.
            ListItemModel m = _reportNormModels.FirstOrDefault(x => (x.Header as ReportNorm).Norm == norm);
            if (m == null)
            {
                ReportNorm n = new ReportNorm();
                n.Norm = norm;
                m = AddReportNorm(n);
            }

            ListBox_ReportNorms.SelectedItem = m;
            if (ListBox_ReportNorms.SelectedItem != null)
                ListBox_ReportNorms.ScrollIntoView(ListBox_ReportNorms.SelectedItem);
        }

        private void ListBox_ReportList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LotteryReport r = ListBox_ReportList.SelectedItem as LotteryReport;
            if (r != null)
                ApplyCurrentReport(r);
        }

        private void Button_NormMoveUp_Click(object sender, RoutedEventArgs e)
        {
            ListItemModel model = ListBox_ReportNorms.SelectedItem as ListItemModel;
            if (model == null)
                return;

            int index = _reportNormModels.IndexOf(model);
            // The first item cannot move up.
            if (index == 0)
                return;

            _reportNormModels.Move(index, index - 1);
            ListBox_ReportNorms.ScrollIntoView(model);
        }

        private void Button_NormMoveDown_Click(object sender, RoutedEventArgs e)
        {
            ListItemModel model = ListBox_ReportNorms.SelectedItem as ListItemModel;
            if (model == null)
                return;

            int index = _reportNormModels.IndexOf(model);
            // The last item cannot move down.
            if (index == _reportNormModels.Count - 1)
                return;
            _reportNormModels.Move(index, index + 1);
            ListBox_ReportNorms.ScrollIntoView(model);
        }
    }
}
