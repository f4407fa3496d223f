/*
 * A WPF control that groups several norm-condition controls and joins them under one group logic,
 * either into a single expression string or into XML. Its state is held in the XAML elements: the
 * checkbox carries the title and the enabled flag, a text run shows the logic label, and a stack
 * panel holds the child conditions. Expression and ToXml walk that panel in display order. LoadXml
 * clears and rebuilds the panel, looking each norm up through the current app's norm manager. Edit
 * opens a modal edit window, and the close button only raises OnAskDelete, so removing the group
 * is left to whoever subscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Xml.Linq;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 条件组
    /// </summary>
    public partial class DataGroupPart_NormGroupCondition : UserControl,IGroupCondition
    {
        /// <summary>
        /// 组条件节点名称
        /// </summary>
        public const String NORMGROUPCONDITION = "NormGroupCondition";

        /// <summary>
        /// 构造函数
        /// </summary>
        public DataGroupPart_NormGroupCondition(LotteryPlayType playType)
        {
            InitializeComponent();
            // The play type is kept so that Edit can pass it on to the edit window.
            CurrentPlayType = playType;
        }

        /// <summary>
        /// 移除组时发生
        /// </summary>
        public event EventHandler OnAskDelete;

        /// <summary>
        /// 当前彩种的玩法类型
        /// </summary>
        public LotteryPlayType CurrentPlayType { get; private set; }

        /// <summary>
        /// 指示组条件是否可以编辑
        /// </summary>
        public Boolean CanConditionEdit
        {
            // Editability is not a separate flag; it is read from and written to the edit button's
            // visibility, so hiding the button is the same as turning editing off.
            get { return EditButton.Visibility == System.Windows.Visibility.Visible; }
            set { EditButton.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }
        }
       /// <summary>
        /// 指示组条件是否可以移除
       /// </summary>
        public Boolean CanConditionDelete
        {
            // Like CanConditionEdit, this is backed only by the close button's visibility.
            get { return CloseButton.Visibility == System.Windows.Visibility.Visible; }
            set { CloseButton.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed; }
        }
        /// <summary>
        /// 组条件文本
        /// </summary>
        public String ConditionTitle
        {
            get
            {
                if (CheckBox_IsConditionEnabled.Content != null)
                {
                    // The title is whatever the checkbox displays, so a title set through
                    // ConditionTitle comes back as the same string.
                    return CheckBox_IsConditionEnabled.Content.ToString();
                }
                return null;
            }
            set
            {
                CheckBox_IsConditionEnabled.Content = value;
            }
        }
        /// <summary>
        /// 是否组条件选择
        /// </summary>
        public Boolean IsConditionEnabled
        {
            get { return CheckBox_IsConditionEnabled.IsChecked.Value; }
            set { CheckBox_IsConditionEnabled.IsChecked = value; }
        }

        /// <summary>
        /// Defaults to 1, the "all hold" logic, so a new group combines its conditions with 并 until
        /// told otherwise.
        /// </summary>
        private Int32 _groupLuoJi = 1;
        /// <summary>
        /// 组条件逻辑
        /// </summary>
        public Int32 GroupLuoJi
        {
            get
            {
                return _groupLuoJi;
            }
            set
            {
                _groupLuoJi = value;
                // The label text comes from GroupLuoJiMap, whose keys are 1 through 4, and the
                // field is stored before the lookup.
                Run_ConditionLuoJi.Text = GroupLuoJiMap[_groupLuoJi];
            }
        }

        /// <summary>
        /// 组逻辑映射
        /// </summary>
        public static Dictionary<Int32, String> GroupLuoJiMap { get; private set; }
        
        /// <summary>
        /// 获取条件表达式
        /// </summary>
        public ConditionExpData Expression
        {
            get
            {
                StringBuilder conditionsb = new StringBuilder();

                // Every child of the panel is cast to DataGroupPart_NormCondition, so the panel
                // may only hold that control type.
                foreach (DataGroupPart_NormCondition c in StackPanel_ConditionPanel.Children)
                {
                    ConditionExpData expdata = c.Expression;
                    // The first child that fails stops the walk: a Result of -1 is passed on with
                    // the child's title put in front of its remarks, and a Result of 0 becomes -1
                    // with a "cannot be empty" message.
                    if (expdata.Result == -1)
                    {
                        return new ConditionExpData(expdata.Result, expdata.Data, c.ConditionTitle + "：" + expdata.Remarks);
                    }
                    else if (expdata.Result == 0)
                    {
                        return new ConditionExpData(-1, expdata.Data, c.ConditionTitle + "：不能为空！");
                    }
                    conditionsb.Append(expdata.Data.ToString()).Append(",");
                }
                // Drops the trailing comma, so children with data A and B give "A,B". With no
                // children the list stays empty and logic 1 gives "并()".
                if (conditionsb.Length > 0)
                {
                    conditionsb.Remove(conditionsb.Length - 1, 1);
                }

                //根据组逻辑获取表达式
                StringBuilder sb = new StringBuilder();
                // Logic 3 wraps the list as 不(并(A,B)), and logic 4 as 等于(相加(A,B),1), which holds
                // when exactly one condition is true. A value outside 1 to 4 adds nothing, so the
                // result is 1 with an empty string.
                if (GroupLuoJi == 1)
                {
                    sb.Append("并(");
                    sb.Append(conditionsb.ToString());
                    sb.Append(")");
                }
                else if (GroupLuoJi == 2)
                {
                    sb.Append("或(");
                    sb.Append(conditionsb.ToString());
                    sb.Append(")");
                }
                else if (GroupLuoJi == 3)
                {
                    sb.Append("不(并(");
                    sb.Append(conditionsb.ToString());
                    sb.Append("))");
                }
                else if (GroupLuoJi == 4)
                {
                    sb.Append("等于(相加(");
                    sb.Append(conditionsb.ToString());
                    sb.Append("),1)");
                }
                return new ConditionExpData(1, sb.ToString(),null);
            }
        }
        /// <summary>
        /// 静态构造
        /// </summary>
        static DataGroupPart_NormGroupCondition()
        {
            GroupLuoJiMap = new Dictionary<Int32, String>();
            GroupLuoJiMap.Add(1, "同时成立");
            GroupLuoJiMap.Add(2, "至少成立一个");
            GroupLuoJiMap.Add(3, "不同时成立");
            GroupLuoJiMap.Add(4, "只成立一个");
        }

        /// <summary>
        /// 对象描述
        /// </summary>
        /// <returns></returns>
        public override String ToString()
        {
            return ConditionTitle;
        }

        /// <summary>
        /// 转化为XML
        /// </summary>
        /// <returns></returns>
        public XElement ToXml()
        {
            // The three attribute names must match the ones LoadXml reads back, and child
            // conditions follow as nested elements in panel order.
            XElement rootELe = new XElement(NORMGROUPCONDITION,
                new XAttribute("ConditionTitle", ConditionTitle),
                new XAttribute("IsConditionEnabled", IsConditionEnabled.ToString()),
                new XAttribute("GroupLuoJi", GroupLuoJi)
            );

            foreach (DataGroupPart_NormCondition c in StackPanel_ConditionPanel.Children)
            {
                rootELe.Add(c.ToXml());
            }
            return rootELe;
        }

        /// <summary>
        /// 加载XML
        /// </summary>
        /// <param name="xml"></param>
        public void LoadXml(XElement xml)
        {
            // An attribute that is missing leaves the matching property as it already was, so
            // partial XML only overrides what it names.
            XAttribute groupTitileA = xml.Attribute("ConditionTitle");
            if (groupTitileA != null)
            {
                ConditionTitle = groupTitileA.Value;
            }

            XAttribute isConditionEnableA = xml.Attribute("IsConditionEnabled");
            if (isConditionEnableA != null)
            {
                IsConditionEnabled = Convert.ToBoolean(isConditionEnableA.Value);
            }

            XAttribute groupLuoJiA = xml.Attribute("GroupLuoJi");
            if (groupLuoJiA != null)
            {
                GroupLuoJi = Convert.ToInt32(groupLuoJiA.Value);
            }

            // Clearing the panel first stops a reload from appending onto the conditions already
            // shown.
            StackPanel_ConditionPanel.Children.Clear();
            foreach (XElement c in xml.Elements())
            {
                //加载一条规则
                String lotteryNormId = c.Attribute("Norm").Value;
                LotteryDataNorm norm = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.NormManager.GetNorm(lotteryNormId);
                if (norm == null)
                {
                    // When a norm id is no longer known, that condition is skipped and loading
                    // goes on with the rest.
                    continue;
                }
                // Each condition is built from its norm, then gets its own XML, then
                // UpdateUIState(1), and only after that is it added to the panel.
                DataGroupPart_NormCondition conditionControl = new DataGroupPart_NormCondition(norm, ConditionPresentType.Auto);
                conditionControl.LoadXml(c);
                conditionControl.UpdateUIState(1);
                StackPanel_ConditionPanel.Children.Add(conditionControl);
            }
        }

        /// <summary>
        /// 编辑
        /// </summary>
        public void Edit()
        {
            NormGroupConditionEditWindow cwin = new NormGroupConditionEditWindow(CurrentPlayType, this);
            // ShowDialog blocks until the window closes. The window receives this control and can
            // change it directly.
            cwin.ShowDialog();
        }

        private void EditButton_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            Edit();
        }

        private void CloseButton_Click_1(object sender, System.Windows.RoutedEventArgs e)
        {
            // The null check skips raising the event when nothing has subscribed, and the sender
            // passed along is this group.
            if (OnAskDelete != null)
            {
                OnAskDelete(this, new EventArgs());
            }
        }
    }
}
