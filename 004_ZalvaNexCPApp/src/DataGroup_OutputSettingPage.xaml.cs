/*
 * Maintains a list of per-group output conditions for the current play type and turns them into
 * configuration XML and into a nested expression string. One add button is created for each number
 * group that shares at least one index with the current play type, and the buttons are rebuilt
 * whenever the play type changes. Each condition is wrapped in a ListItemModelExtend whose Header
 * is the LotteryDataOutputSetting and whose two commands delete or edit it. GetConfig and
 * SetConfig round-trip the list plus the RongCuo tolerance value, and GetFunctionMetadata combines
 * the conditions using that tolerance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using ZalvaNex.Controls;
using System.Collections.ObjectModel;
using ZalvaNex.Controls.DataModel;
using System.Windows.Markup;
using System.Xml.Linq;

namespace ZalvaNex.CP.App
{
    public partial class DataGroup_OutputSettingPage : UserControl, IGroupPage
    {
        /// <summary>
        /// Backing list for FilterContainer; GetConfig and GetFunctionMetadata read each entry's
        /// Header back as a LotteryDataOutputSetting.
        /// </summary>
        ObservableCollection<ListItemModelExtend> _allConditions = new ObservableCollection<ListItemModelExtend>() ;

        public DataGroup_OutputSettingPage()
        {
            InitializeComponent();
            InitForCurrentPlayType();
            CoreClient.Current.LotteryManager.CurrentPlayTypeChanged += new EventHandler<RGBValueChangedEventArgs>(LotteryManager_CurrentPlayTypeChanged);

            FilterContainer.ItemsSource = _allConditions; 
        }

        void LotteryManager_CurrentPlayTypeChanged(object sender, RGBValueChangedEventArgs e)
        {
            InitForCurrentPlayType();
        }
         
        private void Button_Add_Click(object sender, RoutedEventArgs e)
        {
            Dictionary<string, List<int>> allGroups = CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberGroups;
            var con = sender as Button;
            // The button's Tag carries the group name set in InitForCurrentPlayType.
            string group = con.Tag.ToString();
            List<LotteryNumberInfo> numberInfos = new List<LotteryNumberInfo>();
            // Only the group's indexes that belong to the current play type are kept. Buttons
            // exist only for groups with at least one such index, so the list is not empty when
            // Min and Max run below.
            foreach (int i in  allGroups[group])
            {
                if (CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs.Contains(i))
                {
                    numberInfos.Add(CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberInfos[i]);
                }
            }
            // The editor receives the lowest MinValue, the highest MaxValue and the number of kept
            // slots; for example, slots ranging 0 to 9 and 1 to 10 give 0, 10 and 2.
            OutputSettingEditWindow win = new OutputSettingEditWindow(numberInfos.Min(x => x.MinValue), numberInfos.Max(x => x.MaxValue), numberInfos.Count, null);
            win.Owner = Window.GetWindow(this);
            win.Title = group + "出号设置";
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            if (win.ShowDialog() == true)
            {
                var condition = win.Condition;
                // The group is stored on the condition so that editing and GetFunctionMetadata can
                // look up the group's slots later.
                condition.NumberGroup = group;
                ListItemModelExtend temp = new ListItemModelExtend()
                {
                    IconVisibility = Visibility.Visible,
                    Icon = "/ZalvaNex.CP.App.Style;Component/Images/Compute.png",
                    Header = condition,
                    Discription = group + "出号设置",
                    CanExecuteCommand = true,
                    Command = new ActionCommand(CallDeleteCommand),
                    Command2 = new ActionCommand(CallEditCommand),             
                };

                _allConditions.Add(temp);
                FilterContainer.SelectedItem = temp;
            }
            
            
        }

        private void Button_Clear_Click(object sender, RoutedEventArgs e)
        {
            var dr = RGBMessageBox.Show("确定要清除所有出号设置吗？", "确认提示", Window.GetWindow(this), RGBMesType.Question, RGBMesButtons.OKCancel);
            if (dr == RGBMesResult.OK)
            {
                _allConditions.Clear();
            }
        }


        private void InitForCurrentPlayType()
        {
            Dictionary<string, List<int>> allGroups = CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberGroups;
            // Clearing first keeps buttons from a previous play type from lingering.
            StackPanel_Tools.Children.Clear();
            foreach (var kp in allGroups)
            {
                bool find = false;
                // A group qualifies as soon as one of its indexes is part of the current play
                // type.
                foreach (int i in kp.Value)
                {
                    if (CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs.Contains(i))
                    {
                        find = true;
                        break;
                    }
                }
                if (!find)
                    continue;

                string groupName = kp.Key;
                Button addBtn = new Button()
                {
                    IsTabStop = false,
                    Margin = new Thickness(3, 0, 3, 0),
                    Content = "添加" + groupName + "出号设置",
                    Tag = groupName
                };
                GlobalResourceService.BindGlobalResource((FrameworkElement)addBtn, Control.StyleProperty, "MenuButtonStyle");
                (addBtn as Button).ContentTemplate = this.Resources["AddButtonDataTemplate"] as DataTemplate;
                addBtn.Click += new RoutedEventHandler(Button_Add_Click);
                StackPanel_Tools.Children.Add(addBtn);
            }
        }


        /// <summary>
        /// Rebuilds the same slot bounds as Button_Add_Click for the condition's group and opens
        /// the editor with the existing setting. It returns silently when the current play type
        /// covers none of the group's slots, and the dialog result is not read here.
        /// </summary>
        private void CallEditCommand(object p)
        {
            var sender = p as ListItemModelExtend;
            if(sender == null)
            {
                return;
            }

            var param = sender.Header as LotteryDataOutputSetting;
            if (param == null)
                return;

            string group = param.NumberGroup;
            Dictionary<string, List<int>> allGroups = CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberGroups;
            List<LotteryNumberInfo> numberInfos = new List<LotteryNumberInfo>();
            foreach (int i in allGroups[group])
            {
                if (CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs.Contains(i))
                {
                    numberInfos.Add(CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberInfos[i]);
                }
            }
            if (numberInfos.Count == 0)
                return;
            OutputSettingEditWindow win = new OutputSettingEditWindow(numberInfos.Min(x => x.MinValue), numberInfos.Max(x => x.MaxValue), numberInfos.Count, param);
            win.Owner = Window.GetWindow(this);
            win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            win.ShowDialog();
        }

        private void CallDeleteCommand(object p)
        {
            var sender = p as ListItemModelExtend;
            if (sender == null)
            {
                return;
            }

            _allConditions.Remove(sender);
        }


        #region IGroupPage Members

        /// <summary>
        /// Always reports Result 1; the element holds RongCuo as an attribute followed by one child
        /// per condition, produced by its ToXml, in list order.
        /// </summary>
        public ObjectResult GetConfig()
        {
            ObjectResult res = new ObjectResult();

            XElement root = new XElement("Output_Group");

            // The cast drops any fractional part of the editor value.
            int rc = (int)NumberEditor_RongCuo.Value;
            root.Add(new XAttribute("RongCuo", rc));
            foreach(var item in _allConditions)
            {
                var condition = item.Header as LotteryDataOutputSetting;
                var xe = condition.ToXml();
                root.Add(xe);
            }

            res.Result = 1;
            res.Data = root;
            return res;
        }

        public void SetConfig(XElement config)
        {
            // The list is cleared before the null check, so a null config leaves the page empty
            // while RongCuo keeps its previous value.
            _allConditions.Clear();
            if (config == null)
                return;

            var temp = config.Attribute("RongCuo");
            // A missing RongCuo attribute means zero tolerance.
            NumberEditor_RongCuo.Value = (temp == null
                ? 0
                : Convert.ToInt32(temp.Value));
            foreach (var v in config.Elements("OutputSetting"))
            {
                LotteryDataOutputSetting condition = new LotteryDataOutputSetting("");
                condition.LoadXml(v);
                // Settings saved without a group fall back to the first key of NumberGroups so
                // later group lookups have a key.
                if(condition.NumberGroup == null)
                {
                    condition.NumberGroup = CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberGroups.Keys.First();
                }
                ListItemModelExtend item = new ListItemModelExtend()
                {
                    IconVisibility = Visibility.Visible,
                    Icon = "/ZalvaNex.CP.App.Style;Component/Images/Compute.png",
                    Header = condition,
                    Discription = condition.NumberGroup + "出号设置",
                    CanExecuteCommand = true,
                    Command = new ActionCommand(CallDeleteCommand)
                };
                item.Command2 = new ActionCommand(CallEditCommand);
                
                _allConditions.Add(item);
            }
        }

        public ObjectResult GetFunctionMetadata()
        {
            ObjectResult res = new ObjectResult();
            List<string> condtions = new List<string>(_allConditions.Count) ;

            Dictionary<string, List<int>> allGroups = CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberGroups;
            
            foreach (var item in _allConditions)
            {
                var condition = item.Header as LotteryDataOutputSetting;
                List<LotteryNumberInfo> numberInfos = new List<LotteryNumberInfo>();
                // Conditions whose group has no slot in the current play type are skipped and do
                // not count toward the totals below.
                foreach (int i in allGroups[condition.NumberGroup])
                {
                    if (CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs.Contains(i))
                    {
                        numberInfos.Add(CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberInfos[i]);
                    }
                }
                if (numberInfos.Count == 0)
                    continue;
                // Builds one condition string. With two slots named A and B, Value V and HitCount
                // H, the steps give 在(相加(在(A,V),在(B,V)),H); with a single slot A they give
                // 在(在(A,V),H).
                StringBuilder stb = new StringBuilder();
                stb.Append("在(");
                if (numberInfos.Count > 1)
                    stb.Append("相加(");
                foreach (LotteryNumberInfo info in numberInfos)
                {
                    string param = info.Name;
                    stb.Append("在(");
                    stb.Append(param);
                    stb.Append(",");
                    stb.Append(condition.Value);
                    stb.Append("),");
                }
                // Drops the trailing comma left by the loop.
                stb.Remove(stb.Length - 1, 1);
                if (numberInfos.Count > 1)
                    stb.Append(")");
                stb.Append(",");
                stb.Append(condition.HitCount);
                stb.Append(")");
                
                condtions.Add(stb.ToString());
            }

            // Result 0 with no Data when nothing was emitted, including when every condition was
            // skipped.
            if(condtions.Count == 0)
            {
                res.Result = 0; return res;
            }

            // With zero tolerance, several conditions are wrapped in 并(...), and a single one is
            // returned as is.
            int rc = (int)NumberEditor_RongCuo.Value;
            if (rc == 0)
            {
                StringBuilder stb = new StringBuilder();
                if (condtions.Count > 1)
                    stb.Append("并(");
                stb.Append(condtions.ToSplitString(","));
                if(condtions.Count > 1)
                    stb.Append(")");
                res.Result = 1;
                res.Data = stb.ToString();
            }
            else
            {
                // With tolerance rc and n conditions, the sum is compared with n minus rc; for
                // example, three conditions and rc 1 give 大等于(相加(c1,c2,c3),2). A lone condition is
                // returned unchanged, so rc has no effect then.
                StringBuilder stb = new StringBuilder();
                if (condtions.Count > 1)
                    stb.Append("大等于(相加(");
                stb.Append(condtions.ToSplitString(","));
                if (condtions.Count > 1)
                {
                    stb.Append("),");
                    stb.Append(condtions.Count - rc);
                    stb.Append(")");
                }
                res.Result = 1;
                res.Data = stb.ToString() ;
            }

            return res;
        }

        public void ApplyChangedGlobalInfo()
        {
        }

        public void AddCondition(IDataPlan plan, DMSMObject data)
        {
        }

        /// <summary>
        /// Unlike SetConfig, this leaves RongCuo untouched.
        /// </summary>
        public void ClearCondition()
        {
            _allConditions.Clear();
        }

        #endregion
    }
}
