/*
 * Shows the current client's draw data in a grid and lets the user edit, add, delete, import,
 * export and toggle automatic updates. On load the window binds the grid to the default collection
 * view of the data manager's source and scrolls to the last row. It subscribes to the manager's
 * source-changed event to rebind, and unsubscribes when it closes. Every editing or importing
 * action first checks the client's service state and opens a purchase window instead when it is
 * negative. After a successful change it asks the data manager to save. Export skips that service
 * check.
 */
using System;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Input;
using ZalvaNex;
using ZalvaNex.DataEngine;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    public partial class DataViewWindow : RGBWindow
    {
        #region
        /// <summary>
        /// The view the grid is bound to; it is replaced whenever the data source changes, so it
        /// always belongs to the current source instance.
        /// </summary>
        private System.Windows.Data.ListCollectionView _dataView;

        #endregion

        #region
        public DataViewWindow()
        {
            InitializeComponent();
            // Binding waits for Loaded, so the data manager is read only once the window is
            // actually shown.
            this.Loaded += new RoutedEventHandler(DataViewWindow_Loaded);
        }
        private void DataViewWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // GetDefaultView returns one shared view per source collection, so this grid shares
            // sorting and current-item state with any other control bound to the same source; the
            // cast yields null if the view is not a ListCollectionView.
            _dataView = System.Windows.Data.CollectionViewSource.GetDefaultView(CoreApp.CurApp.CurClient.DataManager.DataSource) as System.Windows.Data.ListCollectionView;
            this.DataGrid_Main.ItemsSource = _dataView;
            // With an empty source there is no last item, so the scroll is skipped; otherwise, for
            // example with 120 rows, row index 119 is brought into view.
            if (_dataView.Count != 0) { this.DataGrid_Main.ScrollIntoView(_dataView.GetItemAt(_dataView.Count - 1)); }

            CoreApp.CurApp.CurClient.DataManager.DataSourceChanged += new EventHandler<RGBEventArgs>(DataManager_DataSourceChanged);

            // The initial state is set before the handlers are attached, so loading the window
            // does not trigger an update request or the service check.
            this.CheckBox_AutoUpdate.IsChecked = CoreApp.CurApp.CurClient.AutoUpdateData;
            this.CheckBox_AutoUpdate.Checked += new RoutedEventHandler(this.CheckBox_AutoUpdate_Checked);
            this.CheckBox_AutoUpdate.Unchecked += new RoutedEventHandler(this.CheckBox_AutoUpdate_Unchecked);
        }
        /// <summary>
        /// Repeats the binding steps from Loaded because a new source collection has its own
        /// default view; without rebinding the grid would keep showing the old collection.
        /// </summary>
        private void DataManager_DataSourceChanged(object sender, RGBEventArgs e)
        {
            _dataView = System.Windows.Data.CollectionViewSource.GetDefaultView(CoreApp.CurApp.CurClient.DataManager.DataSource) as System.Windows.Data.ListCollectionView;
            this.DataGrid_Main.ItemsSource = _dataView;
            if (_dataView.Count != 0) { this.DataGrid_Main.ScrollIntoView(_dataView.GetItemAt(_dataView.Count - 1)); }
        }
        #endregion

        #region
        protected override void OnClosed(EventArgs e)
        {
            // Removing a freshly created delegate works because delegates with the same target and
            // method compare equal; without this the data manager would keep this closed window
            // alive and keep calling it.
            if(CoreApp.CurApp.CurClient != null && CoreApp.CurApp.CurClient.DataManager != null)
                CoreApp.CurApp.CurClient.DataManager.DataSourceChanged -= new EventHandler<RGBEventArgs>(DataManager_DataSourceChanged);

            base.OnClosed(e);
            if (this.Owner != null)
            {
                this.Owner.Activate();
            }
        }

        #endregion

        #region
        /// <summary>
        /// Opens the edit dialog for the selected row and saves only when the dialog returns true;
        /// Cancel or closing leaves storage untouched.
        /// </summary>
        private void Button_Edit_Click(object sender, RoutedEventArgs e)
        {
            if (CoreApp.CurApp.CurClient.ServiceState < 0)
            {
                var win = new ServiceBuyWindow();
                win.Owner = Window.GetWindow(this);
                win.ShowDialog();
                return;
            }

            if (this.DataGrid_Main.SelectedItem == null)
            {
                RGBMessageBox.Show("请先选择要修改的开奖数据", "信息提示");
                return;
            }
            Window win1 = new DataEditWindow(this.DataGrid_Main.SelectedItem as LotteryData);
            win1.Owner = this;
            if (win1.ShowDialog() == true)
            {
                CoreApp.CurApp.CurClient.DataManager.SaveData();
            }
        }
        /// <summary>
        /// Same flow as editing, but the dialog is created without a record, so it starts empty.
        /// </summary>
        private void Button_New_Click(object sender, RoutedEventArgs e)
        {
            if (CoreApp.CurApp.CurClient.ServiceState < 0)
            {
                var win = new ServiceBuyWindow();
                win.Owner = Window.GetWindow(this);
                win.ShowDialog();
                return;
            }

            Window win1 = new DataEditWindow();
            win1.Owner = this;
            if (win1.ShowDialog() == true)
            {
                CoreApp.CurApp.CurClient.DataManager.SaveData();
            }
        }
        private void Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            if (CoreApp.CurApp.CurClient.ServiceState < 0)
            {
                var win = new ServiceBuyWindow();
                win.Owner = Window.GetWindow(this);
                win.ShowDialog();
                return;
            }

            if (this.DataGrid_Main.SelectedItem == null)
            {
                RGBMessageBox.Show("请先选择要删除的开奖数据", "信息提示");
                return;
            }

            // The null check uses the single SelectedItem, but the delete uses every selected row:
            // each is cast to LotteryData and its Term is collected, so selecting three rows sends
            // three terms in one call.
            ObjectResult ret = CoreApp.CurApp.CurClient.DataManager.DeleteData((from LotteryData item in this.DataGrid_Main.SelectedItems select item.Term).ToList());
            // A Result of 1 means success; any other value shows the returned Remarks as an error
            // and skips saving.
            if (ret.Result != 1)
            {
                RGBMessageBox.Show(ret.Remarks, "错误提示", this, RGBMesType.Error);
                return;
            }
            RGBMessageBox.Show(ret.Remarks, "信息提示", this, RGBMesType.Succeed);

            CoreApp.CurApp.CurClient.DataManager.SaveData();
        }
        /// <summary>
        /// Double-clicking a row behaves like the edit button, except that with no selection it
        /// returns silently instead of showing a message.
        /// </summary>
        private void DataGrid_Main_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (CoreApp.CurApp.CurClient.ServiceState < 0)
            {
                var win = new ServiceBuyWindow();
                win.Owner = Window.GetWindow(this);
                win.ShowDialog();
                return;
            }

            if (this.DataGrid_Main.SelectedItem == null)
            {
                return;
            }
            Window win1 = new DataEditWindow(this.DataGrid_Main.SelectedItem as LotteryData);
            win1.Owner = this;
            if (win1.ShowDialog() == true)
            {
                CoreApp.CurApp.CurClient.DataManager.SaveData();
            }
        }
        /// <summary>
        /// Asks for the two separators first, then the file. Cancelling either dialog ends the
        /// method without importing.
        /// </summary>
        private void Button_Import_Click(object sender, RoutedEventArgs e)
        {
            if (CoreApp.CurApp.CurClient.ServiceState < 0)
            {
                var win = new ServiceBuyWindow();
                win.Owner = Window.GetWindow(this);
                win.ShowDialog();
                return;
            }

            DataFormatWindow win1 = new DataFormatWindow();
            win1.Owner = this;
            if (win1.ShowDialog() == false) { return; }

            System.Windows.Forms.OpenFileDialog openDialog1 = new System.Windows.Forms.OpenFileDialog();
            openDialog1.Filter = "文本文档(*.txt)|*.txt";
            if (openDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                using (StreamReader sr = new StreamReader(openDialog1.FileName))
                {
                    string content = sr.ReadToEnd();
                    try
                    {
                        // The final false is the only difference from the appending import below,
                        // which passes true with otherwise identical steps.
                        CoreApp.CurApp.CurClient.DataManager.ImportData(content, win1.Split1, win1.Split2, false);
                        CoreApp.CurApp.CurClient.DataManager.SaveData();

                        RGBMessageBox.Show("数据导入成功。", "信息提示");
                        return;
                    }
                    catch
                    {
                        RGBMessageBox.Show("导入失败：数据格式错误。", "信息提示");
                        return;
                    }
                }
            }
        }
        private void Button_AppandImport_Click(object sender, RoutedEventArgs e)
        {
            if (CoreApp.CurApp.CurClient.ServiceState < 0)
            {
                var win = new ServiceBuyWindow();
                win.Owner = Window.GetWindow(this);
                win.ShowDialog();
                return;
            }

            DataFormatWindow win1 = new DataFormatWindow();
            win1.Owner = this;
            if (win1.ShowDialog() == false) { return; }

            System.Windows.Forms.OpenFileDialog openDialog1 = new System.Windows.Forms.OpenFileDialog();
            openDialog1.Filter = "文本文档(*.txt)|*.txt";
            if (openDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                using (StreamReader sr = new StreamReader(openDialog1.FileName))
                {
                    string content = sr.ReadToEnd();
                    try
                    {
                        CoreApp.CurApp.CurClient.DataManager.ImportData(content, win1.Split1, win1.Split2, true);
                        CoreApp.CurApp.CurClient.DataManager.SaveData();

                        RGBMessageBox.Show("数据导入成功。", "信息提示");
                        return;
                    }
                    catch
                    {
                        RGBMessageBox.Show("导入失败：数据格式错误。", "信息提示");
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Export reads data without modifying it and is not gated by the service state.
        /// </summary>
        private void Button_Export_Click(object sender, RoutedEventArgs e)
        {
            DataFormatWindow win1 = new DataFormatWindow();
            win1.Owner = this;
            if (win1.ShowDialog() == false) { return; }

            System.Windows.Forms.SaveFileDialog saveDialog1 = new System.Windows.Forms.SaveFileDialog();
            saveDialog1.Filter = "文本文档(*.txt)|*.txt";
            // The suggested file name is the current lottery's name followed by a fixed suffix.
            saveDialog1.FileName = CoreApp.Current.CurrentLotteryInfo.Name + "开奖数据";
            if (saveDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The separators and the include-time choice from the format dialog decide the
                // layout of the exported text.
                var content = CoreApp.CurApp.CurClient.DataManager.ExportData(win1.Split1, win1.Split2, win1.ContainTime);
                string path = saveDialog1.FileName;
                FileSystem.SaveSafeFileForString(content, path);

                RGBMessageBox.Show("数据导出成功。", "信息提示");
            }
        }
        private void CheckBox_AutoUpdate_Checked(object sender, RoutedEventArgs e)
        {
            // The guard stops a repeated update request when the flag is already on, which is the
            // case when the unchecked handler below forces the box back to checked.
            if (CoreApp.CurApp.CurClient.AutoUpdateData) { return; }

            CoreApp.CurApp.CurClient.AutoUpdateData = true;

            CoreApp.CurApp.CurClient.UpdateData(UpdateDataCallback);
        }
        private void CheckBox_AutoUpdate_Unchecked(object sender, RoutedEventArgs e)
        {
            if (CoreApp.CurApp.CurClient.ServiceState < 0)
            {
                // Rechecking raises Checked, but because AutoUpdateData was never cleared the
                // checked handler returns at once, so no second update is started.
                this.CheckBox_AutoUpdate.IsChecked = true;

                var win = new ServiceBuyWindow();
                win.Owner = Window.GetWindow(this);
                win.ShowDialog();
                return;
            }

            CoreApp.CurApp.CurClient.AutoUpdateData = false;
        }
        /// <summary>
        /// A null result or a Result of 1 is treated as nothing to report; any other result shows
        /// its Remarks as an error owned by this window.
        /// </summary>
        private void UpdateDataCallback(ObjectResult ret)
        {
            if (ret == null || ret.Result == 1) { return; }
            RGBMessageBox.Show(ret.Remarks, "错误提示", this, RGBMesType.Error);
        }
        #endregion
    }
}
