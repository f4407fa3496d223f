/*
 * Code-behind event handlers for the norm-editing window. On first load they create the norm list
 * and defer loading reports and codes. A click on a code in the tree adds it to the current
 * report's norm list, or selects it if already there. Picking a report replaces the norm list with
 * that report's norms, and two buttons reorder the selected norm.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZalvaNex.Controls;
using ZalvaNex.Controls.DataModel;


namespace ZalvaNex.CP.App
{
    public partial class FXFAEditWindow : RGBWindow
    {
        private bool _isLoaded = false;
        private void NormEditPage_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // Loaded can fire more than once for the same window, so this flag keeps the setup
            // from running twice.
            if (_isLoaded) return;
            _isLoaded = true;



            // The collection must exist before any handler touches it, since the click, move and
            // report-apply code all read or modify it.
            _reportNormModels = new System.Collections.ObjectModel.ObservableCollection<ListItemModel>();
            this.ListBox_ReportNorms.ItemsSource = _reportNormModels;
            // Queued on the dispatcher instead of called directly, so LoadConfig runs after the
            // Loaded event finishes rather than inside it.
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
       

        private void ListBox_CodeList_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            var obj = e.OriginalSource as UIElement;
            if (obj == null)
                return;
            var f = obj.FindFirstParentByType(typeof(System.Windows.Controls.TreeViewItem)) as System.Windows.Controls.TreeViewItem;
            // Group folders are created with Tag "Folder", so a null Tag selects only the code
            // items under them.
            if (f != null && f.Tag == null && f.Header != null)
            {
                var header = f.Header as LotteryDataNorm;
                if (header != null)
                {
                    // Each code appears at most once in the norm list: an existing entry for the
                    // same norm is reused instead of adding a duplicate.
                    var item = _reportNormModels.FirstOrDefault(x =>  (x.Header as ReportNorm).Norm == header);
                    if (item == null)
                    {
                        var m = new ReportNorm();
                        m.Norm = header;
                        item = AddReportNorm(m);                        
                    }

                    this.ListBox_ReportNorms.SelectedItem = item;
                    if (this.ListBox_ReportNorms.SelectedItem != null)
                    {
                        this.ListBox_ReportNorms.ScrollIntoView(this.ListBox_ReportNorms.SelectedItem);
                    }     
                }
            }
        }

        private void ListBox_ReportList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            var item = this.ListBox_ReportList.SelectedItem as LotteryReport;
            if (item != null)
            {

                ApplyCurrentReport(item);
            }
        }

        private void Button_NormMoveUp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var item = this.ListBox_ReportNorms.SelectedItem as ListItemModel;
            if (item == null)
                return;
            var index = _reportNormModels.IndexOf(item);
            // The first item cannot move further up; Move(index, index - 1) shifts it one place
            // toward the top.
            if (index == 0)
                return;
            _reportNormModels.Move(index, index - 1);
            this.ListBox_ReportNorms.ScrollIntoView(item);
        }

        private void Button_NormMoveDown_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            var item = this.ListBox_ReportNorms.SelectedItem as ListItemModel;
            if (item == null)
                return;
            var index = _reportNormModels.IndexOf(item);
            // The last item cannot move down, so the index is compared with Count - 1.
            if (index == _reportNormModels.Count - 1)
                return;
            _reportNormModels.Move(index, index + 1);
            this.ListBox_ReportNorms.ScrollIntoView(item);
        }
    }
}
