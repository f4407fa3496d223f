/*
 * Provides a window for creating, editing and deleting custom plans. Loading fills a combo box
 * with plan builders, and the selected builder's KeyDatas become one toggle button per data
 * position. Clicking a plan in the list selects the matching builder and checks the toggles for
 * that plan's positions. Saving gathers the checked toggles, asks for a name, checks it against
 * every existing plan and then calls SaveCustomPlan. After a save or delete, the list reloads and
 * the current plan is cleared.
 */
using ZalvaNex.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace ZalvaNex.CP.App
{
    public partial class DataPlanEditWindow : RGBWindow
    {
        /// <summary>
        /// Set by the first Loaded event so later Loaded events do not subscribe the
        /// SelectionChanged handler a second time.
        /// </summary>
        bool _isLoaded = false;
        /// <summary>
        /// The plan last clicked in the list. It is null after the list reloads, and Delete needs
        /// it to be set.
        /// </summary>
        IDataPlan _curDataPlan = null;
        public DataPlanEditWindow()
        {
            this.InitializeComponent();

            this.Loaded += DataPlanEditWindow_Loaded;
        }

        private void DataPlanEditWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isLoaded)
                return;
            _isLoaded = true;
            // BeginInvoke queues the loading on the dispatcher, so it runs after the Loaded
            // handler returns instead of inside it.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                LoadConfig();
            }));
        }

        void LoadConfig()
        {
            // Changing the builder selection rebuilds the data-position toggles through the
            // SelectionChanged handler.
            ComboBox_CustomPlanBuilderList.ItemsSource = CoreApp.Current.CurrentClient.NormManager.GetAllCustomPlanBuilders();
            if (ComboBox_CustomPlanBuilderList.HasItems)
                ComboBox_CustomPlanBuilderList.SelectedIndex = 0;
            // The handler is attached after the initial SelectedIndex is set, so that first
            // selection does not fire it. LoadCustomPlanData is therefore called directly below.
            ComboBox_CustomPlanBuilderList.SelectionChanged += ComboBox_CustomPlanBuilderList_SelectionChanged;

            LoadCustomPlanData();
            LoadCustomPlanList();
        }

        private void ComboBox_CustomPlanBuilderList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoadCustomPlanData();
        }

        private void ListBox_NormList_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The as cast gives null when the selection is not an IDataPlan, and
            // UpdateCustomPlanData then does nothing.
            _curDataPlan = ListBox_NormList.SelectedItem as IDataPlan;
            UpdateCustomPlanData();
        }

        private void Button_Save_Click(object sender, RoutedEventArgs e)
        {
            SaveAs();
        }

        private void Button_Delete_Click(object sender, RoutedEventArgs e)
        {
            Delete();
        }

        private void LoadCustomPlanList()
        {
            _curDataPlan = null;
            // Only plans in the custom-plan group are listed. SaveAs checks the same group string
            // when it tests for a name clash.
            ListBox_NormList.ItemsSource = CoreApp.CurApp.CurClient.NormManager.GetDataPlanList().Where(x => (x.Group == "自定义计划系列"));
        }

        private void LoadCustomPlanData()
        {
            var curBuilder = ComboBox_CustomPlanBuilderList.SelectedItem as CustomPlanBuilder;
            if (curBuilder == null)
            {
                return;
            }
            // The DM and SM toggles are shown only when the builder has the matching remarks text,
            // and each label is a fixed prefix plus that text.
            if (!string.IsNullOrWhiteSpace(curBuilder.DMRemarks))
            {
                ToggleButton_DM.Content = "定码：" + curBuilder.DMRemarks;
                ToggleButton_DM.Visibility = Visibility.Visible;
            }
            else
            {
                ToggleButton_DM.Content = "";
                ToggleButton_DM.Visibility = Visibility.Collapsed;
            }
            if (!string.IsNullOrWhiteSpace(curBuilder.SMRemarks))
            {
                ToggleButton_SM.Content = "杀码：" + curBuilder.SMRemarks;
                ToggleButton_SM.Visibility = Visibility.Visible;
            }
            else
            {
                ToggleButton_SM.Content = "";
                ToggleButton_SM.Visibility = Visibility.Collapsed;
            }

            // One of the two toggles is checked by default, with DM preferred whenever it is
            // visible.
            if (ToggleButton_DM.Visibility == Visibility.Visible)
                ToggleButton_DM.IsChecked = true;
            else
                ToggleButton_SM.IsChecked = true;

            // The old toggles are removed before new ones are added, so the panel only ever holds
            // the current builder's positions.
            WrapPanel_DataPosition.Children.Clear();
            foreach (var dataPosition in curBuilder.KeyDatas)
            {
                ToggleButton toggle = new ToggleButton() { Content = dataPosition };
                GlobalResourceService.SetStyleKey(toggle, "ToggleButton_Select");
                WrapPanel_DataPosition.Children.Add(toggle);
            }
        }

        /// <summary>
        /// The builder is chosen from the plan's concrete type, and setting SelectedItem fires
        /// SelectionChanged, which rebuilds the toggles. That rebuild must finish before the
        /// checking loops below run. A plan of any other type leaves the form unchanged.
        /// </summary>
        private void UpdateCustomPlanData()
        {
            if (_curDataPlan == null)
            {
                return;
            }
            List<string> dataPositions = null;
            if (_curDataPlan is DSPlan)
            {
                ComboBox_CustomPlanBuilderList.SelectedItem = CoreApp.CurApp.CurClient.NormManager.GetAllCustomPlanBuilders().FirstOrDefault(x => x.CustomPlanType == PlanType.定位);
                dataPositions = (_curDataPlan as DSPlan).Norms.Select(x => x.Name).ToList();
            }
            else if (_curDataPlan is GSPlan)
            {
                ComboBox_CustomPlanBuilderList.SelectedItem = CoreApp.CurApp.CurClient.NormManager.GetAllCustomPlanBuilders().FirstOrDefault(x => x.CustomPlanType == PlanType.公式);
                dataPositions = (_curDataPlan as GSPlan).Norms.Select(x => x.Name).ToList();
            }
            else if (_curDataPlan is DWDSPlan)
            {
                ComboBox_CustomPlanBuilderList.SelectedItem = CoreApp.CurApp.CurClient.NormManager.GetAllCustomPlanBuilders().FirstOrDefault(x => x.CustomPlanType == PlanType.趣味);
                dataPositions = (_curDataPlan as DWDSPlan).Norms.Select(x => x.Name).ToList();
            }
            else if (_curDataPlan is MCPlan)
            {
                var curBuilder = CoreApp.CurApp.CurClient.NormManager.GetAllCustomPlanBuilders().FirstOrDefault(x => x.CustomPlanType == PlanType.麻吃);
                ComboBox_CustomPlanBuilderList.SelectedItem = curBuilder;
                // The key numbers are zero-padded to the length of the builder's first KeyData so
                // they match the toggle labels. For example, with a KeyData "00", the number 7
                // becomes "07".
                dataPositions = (_curDataPlan as MCPlan).KeyNumbers.Select(x => x.ToString("D" + curBuilder.KeyDatas[0].Length)).ToList();
            }
            else
                return;

            if (_curDataPlan.DSType == DMSMType.定码)
                ToggleButton_DM.IsChecked = true;
            else
                ToggleButton_SM.IsChecked = true;
            TextBox_Remark.Text = _curDataPlan.Description == null ? "" : _curDataPlan.Description;

            // Every toggle is cleared first, so no checks remain from an earlier plan whose
            // builder matched.
            foreach (ToggleButton toggle in WrapPanel_DataPosition.Children)
            {
                toggle.IsChecked = false;
            }
            // Each position checks the first toggle whose label equals it, and positions with no
            // matching toggle are skipped.
            foreach (var dataPosition in dataPositions)
            {
                foreach (ToggleButton toggle in WrapPanel_DataPosition.Children)
                {
                    if (toggle.Content.ToString() == dataPosition)
                    {
                        toggle.IsChecked = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the plan was saved. Every rejection or cancel shows a message or
        /// simply returns false.
        /// </summary>
        private bool SaveAs()
        {
            List<string> dataPositions = new List<string>();
            foreach (ToggleButton toggle in WrapPanel_DataPosition.Children)
            {
                if (toggle.IsChecked == true)
                {
                    dataPositions.Add(toggle.Content.ToString());
                }
            }
            // A plan needs at least two checked positions. With zero or one, it is rejected before
            // any name is asked for.
            if (dataPositions.Count < 2)
            {
                RGBMessageBox.Show("至少要选择两个数据位置。", "信息提示", null, RGBMesType.Error, RGBMesButtons.Confirm);
                return false;
            }
            PlanType ptype = (ComboBox_CustomPlanBuilderList.SelectedItem as CustomPlanBuilder).CustomPlanType;
            // The plan is DM only when the DM toggle is checked. Anything else, including null, is
            // saved as SM.
            DMSMType dmsm = ToggleButton_DM.IsChecked == true ? DMSMType.定码 : DMSMType.杀码;
            string remark = TextBox_Remark.Text;
            // The name prompt is prefilled with the current plan's name, so editing that plan
            // defaults to overwriting it.
            string planName = AskTextWindow.Show("输入计划名称", "", _curDataPlan == null ? "" : _curDataPlan.Name, null, this);
            if (string.IsNullOrWhiteSpace(planName))
            {
                return false;
            }
            // The name is looked up among all plans, not only custom ones.
            var existPlan = CoreApp.CurApp.CurClient.NormManager.GetDataPlanList().FirstOrDefault(x => (x.Name == planName));
            if (existPlan != null)
            {
                // A name held by a plan outside the custom group cannot be reused. A name held by
                // a custom plan can be overwritten only after the user answers Yes.
                if (existPlan.Group != "自定义计划系列")
                {
                    RGBMessageBox.Show("此计划名称已被系统预置计划占用，请另外设置名称。", "信息提示", null, RGBMesType.Error, RGBMesButtons.Confirm);
                    return false;
                }
                if (RGBMessageBox.Show(planName + "已存在，要更改此计划吗？", "信息提示", null, RGBMesType.Question, RGBMesButtons.YesNo) != RGBMesResult.Yes)
                {
                    return false;
                }
            }
            var result = CoreApp.CurApp.CurClient.NormManager.SaveCustomPlan(planName, ptype, dmsm, dataPositions,remark);
            if (result.Result != ClientResult.Success)
            {
                RGBMessageBox.Show(result.Remarks, "信息提示", null, RGBMesType.Error, RGBMesButtons.Confirm);
                return false;
            }
            // Reloading the list also clears the current plan.
            LoadCustomPlanList();
            RGBMessageBox.Show("自定义计划保存成功。", "信息提示", null, RGBMesType.Information, RGBMesButtons.Confirm);
            return true;
        }

        private void Delete()
        {
            // Deleting works on the plan last clicked in the list, not on what the form currently
            // shows.
            if (_curDataPlan == null)
            {
                RGBMessageBox.Show("请选择要删除的计划。", "信息提示");
                return;
            }
            var result = CoreApp.CurApp.CurClient.NormManager.DeleteCustomPlan(_curDataPlan);
            if (result.Result != ClientResult.Success)
            {
                RGBMessageBox.Show(result.Remarks, "信息提示", null, RGBMesType.Error, RGBMesButtons.Confirm);
                return;
            }
            LoadCustomPlanList();
            RGBMessageBox.Show("自定义计划删除成功。", "信息提示", null, RGBMesType.Information, RGBMesButtons.Confirm);
        }
    }
}
