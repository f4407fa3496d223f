/*
 * Lets the user keep a list of QQ window names shown in DataGrid_Main. The constructor copies the
 * passed list into the Data collection, and the grid is bound to it once the window has loaded.
 * The New, Delete and Edit handlers then change Data or its items. Adds and deletes change only
 * Data, not the caller's list, but renames act on the same QunInfo objects the list holds.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 群发窗口列表编辑状态
    /// </summary>
    public partial class QunEditWindow : RGBRibbonWindow
    {
        /// <summary>
        /// 窗口所持有的数据
        /// </summary>
        public ObservableCollection<QunInfo> Data { get; private set; }


        /// <summary>
        /// Chains to the main constructor with null, so Data starts as an empty collection.
        /// </summary>
        public QunEditWindow()
            : this(null)
        {
        }
        /// <summary>
        /// 指定数据的初始化
        /// </summary>
        /// <param name="qqQunList"></param>
        public QunEditWindow(List<QunInfo> qqQunList)
        {
            InitializeComponent();

            if (qqQunList != null)
            {
                Data = new ObservableCollection<QunInfo>(qqQunList);
            }
            else
            {
                Data = new ObservableCollection<QunInfo>();
            }

            // The grid is bound in the Loaded handler rather than here, so it shows whatever Data
            // holds at load time.
            this.Loaded += new RoutedEventHandler(DataViewWindow_Loaded);
        }
        void DataViewWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.DataGrid_Main.ItemsSource = Data;
        }

        private void Button_New_Click(object sender, RoutedEventArgs e)
        {
            var name = AskTextWindow.Show("输入QQ窗口名称", "注意：这里应该输入QQ群名称或者QQ好友的名称，而不是号码。");
            // A cancelled prompt or an answer that is empty or only whitespace adds nothing.
            if (!string.IsNullOrWhiteSpace(name))
            {
                Data.Add(new QunInfo(name));
            }
        }
        private void Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            // Without a selection there is nothing to remove, so the click does nothing.
            if (this.DataGrid_Main.SelectedItem != null)
            {
                Data.Remove(this.DataGrid_Main.SelectedItem as QunInfo);
            }
        }

        private void Button_Edit_Click(object sender, RoutedEventArgs e)
        {
            Edit();
        }
        private void DataGrid_Main_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Edit();
        }

        /// <summary>
        /// Shared by the Edit button and a double-click on the grid, so both behave the same way.
        /// </summary>
        private void Edit()
        {
            QunInfo editQun = this.DataGrid_Main.SelectedItem as QunInfo;
            if (editQun == null)
            {
                RGBMessageBox.Show("请先选择要编辑的QQ窗口。");
                return;
            }

            // The prompt is pre-filled with the current name; a blank answer keeps that name.
            var name = AskTextWindow.Show("输入QQ窗口名称", "注意：这里应该输入QQ群名称或者QQ好友的名称，而不是号码。", editQun.Name);
            if (!string.IsNullOrWhiteSpace(name))
            {
                // The Name setter raises a change notification for Name, so the row is updated in
                // place rather than replaced in Data.
                editQun.Name = name;
            }
        }
    }
}
