/*
 * Loads available codes and saved reports, and saves or deletes reports. Codes come from the
 * client's norm manager, grouped by their Group value into folder items in the code tree. Saved
 * reports fill the report list. The norm list edited in the window is an observable collection of
 * list items, each wrapping a ReportNorm and carrying its own remove command. Saving builds a new
 * report from that collection in its current order. Deleting removes the report picked last in the
 * report list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ZalvaNex.Controls;
using ZalvaNex.Controls.DataModel;



namespace ZalvaNex.CP.App
{
    public partial class FXFAEditWindow : RGBWindow
    {
        
        /// <summary>
        /// Editing list bound to ListBox_ReportNorms; each item's Header is a ReportNorm, and its
        /// order is the order a saved report gets.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ListItemModel> _reportNormModels;

        private List<LotteryReport> _reports;
        /// <summary>
        /// Report last picked from the report list, held as a clone; Delete uses its name.
        /// </summary>
        private LotteryReport _currentReport;

        private List<LotteryDataNorm> _normList;

        /// <summary>
        /// One collection view per group, keyed by the group value and used as the ItemsSource of
        /// that group's folder.
        /// </summary>
        private Dictionary<String, System.ComponentModel.ICollectionView> _groupNormView;

        private void LoadCodeList()
        {
            _normList = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.NormManager.GetDataNormList();
           
            _groupNormView = new Dictionary<string, System.ComponentModel.ICollectionView>();
            ListBox_CodeList.Items.Clear();
            // GroupBy yields each key once, so the Add below never meets a key twice.
            foreach (var normGroup in _normList.GroupBy(x => x.Group))
            {
                var item = new RGBTreeViewItem() { Tag = "Folder", Header = normGroup.Key };

                _groupNormView.Add(normGroup.Key, System.Windows.Data.CollectionViewSource.GetDefaultView(normGroup.ToList()));

                GlobalResourceService.BindGlobalResource(item, RGBTreeViewItem.HeaderTemplateProperty, "FolderTemplate");
                GlobalResourceService.BindGlobalResource(item, RGBTreeViewItem.ItemContainerStyleProperty, "ClickRGBTreeViewItem");
                GlobalResourceService.BindGlobalResource(item, RGBTreeViewItem.ItemTemplateProperty, "CodeTemplate");

                item.ItemsSource = _groupNormView[normGroup.Key];
                ListBox_CodeList.Items.Add(item);
            }
        }

        private void Button_Save_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Save();
        }

        private void Button_Delete_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Delete();
        }

        private bool Save(string name)
        {
            // A negative service state blocks saving: the service purchase window opens as a
            // dialog, and nothing is saved.
            if (CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.ServiceState < 0)
            {
                var win = new ServiceBuyWindow();
                win.Owner = System.Windows.Window.GetWindow(this);
                win.ShowDialog();
                return false;
            }
            var result = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.NormManager.CheckReportName(name);
            // A result of -2 stops the save after showing an error. A result of -3 only asks for
            // confirmation, and OK lets the save go on.
            if (result.Result == -2)
            {
                RGBMessageBox.Show(result.Remarks, "信息提示", null, RGBMesType.ERROR, RGBMesButtons.OK);
                return false;
            } if (result.Result == -3)
            {                   
                if (RGBMessageBox.Show(result.Remarks, "信息提示", null, RGBMesType.WARNING, RGBMesButtons.OKCancel) != RGBMesResult.OK)
                    return false;
            }

            var report = new LotteryReport();
            report.Name = name;

            // The report takes its norms straight from the list items, in the order they are
            // shown.
            report.Norms = new List<ReportNorm>( _reportNormModels.Select(x => x.Header as ReportNorm));

           
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.NormManager.SaveReport(report, true);
            // True here only means the save was requested; SaveReport's own outcome is not
            // checked.
            return true;
        }

        private void Save()
        {
            var name = AskTextWindow.Show("输入分析方案名称", "", "", null, this);
            // An empty or whitespace-only name, including a cancelled prompt, ends the save
            // without any message.
            if (string.IsNullOrWhiteSpace(name))
                return;
            if (Save(name))
            {
                LoadReports();
                // The reload creates new report objects, so this selection fires SelectionChanged,
                // and ApplyCurrentReport rebuilds the norm list from the saved report.
                ListBox_ReportList.SelectedItem = _reports.FirstOrDefault(x => x.Name == name);
            }
        }
        private void Delete()
        {
            if (CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.ServiceState < 0)
            {
                var win = new ServiceBuyWindow();
                win.Owner = System.Windows.Window.GetWindow(this);
                win.ShowDialog();
                return;
            }
            if (_currentReport == null)
            {
                RGBMessageBox.Show("请先选择要删除的分析方案！", "信息提示", null);
                return;
            }
            if (RGBMessageBox.Show("确定要删除分析方案《" + _currentReport.Name + "》吗？", "信息提示", null, RGBMesType.QUESTION, RGBMesButtons.OKCancel) != RGBMesResult.OK)
                return;
            var result = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.NormManager.DeleteReport(_currentReport.Name);
            RGBMessageBox.Show(result.Remarks, "信息提示", null, result.Result == 1 ? RGBMesType.SUCCESS : RGBMesType.ERROR);
            if (result.Result == 1)
            {
                LoadReports();
                // Only the report reference is cleared; the norm list on screen keeps the deleted
                // report's norms.
                _currentReport = null;
            }
        }
        private ListItemModel AddReportNorm(ReportNorm norm)
        {
            var model = new ListItemModel()
            {
                IconVisibility = System.Windows.Visibility.Visible,
                Icon = "/ZalvaNex.CP.App.Style;Component/Images/Compute.png",
                Header= norm,
                Discription = norm.Norm.Tip,
                CanExecuteCommand = true,
                Command = new ActionCommand(CallDeleteCommand)
            };
            
            _reportNormModels.Add(model);
            return model;
        }

        private void CallDeleteCommand(object p)
        {
            // The command parameter must be the list item itself; anything else is ignored.
            var item = p as ListItemModel;
            if (item == null)
                return;
            _reportNormModels.Remove(item);
        }
        private void ApplyCurrentReport(LotteryReport report)
        {
            // The editing list is built from a clone, not from the instance held in _reports.
            report = report.Clone();
            _reportNormModels.Clear();
            _currentReport = report;
            foreach (var item in _currentReport.Norms)
            {
                AddReportNorm(item);
            }
        }
        private void LoadReports()
        {
            _reports = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.NormManager.GetDataReportList();
            ListBox_ReportList.ItemsSource = _reports;
        }
    }
}
