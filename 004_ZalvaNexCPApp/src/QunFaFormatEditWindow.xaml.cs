/*
 * Edits the group-send message format settings held by CoreClient.Current.PlanQunFaFormatManager.
 * The constructor copies every setting into its editor. OK writes all of them back and sets
 * DialogResult to true; Cancel sets false and writes nothing, so the manager keeps its old values.
 * The two remove-error check boxes are shown only when the service state is below 0 or above 2.
 * Either way they are still loaded and saved, so a hidden box keeps whatever value the manager
 * held.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 群发格式编辑窗口
    /// </summary>
    public partial class QunFaFormatEditWindow : RGBRibbonWindow
    {
        #region // Constant

        /// <summary>
        /// 面板本身的数据在配置文件中的保存节点名称
        /// </summary>
        private const string SETTING_NODE_NAME = "QunFaFormatEditWindow";

        #endregion // Constant


        /// <summary>
        /// 初始化
        /// </summary>
        public QunFaFormatEditWindow()
        {
            // Must run before any named control is touched, because it creates them from the
            // markup.
            InitializeComponent();

            // Visible only when ServiceState is outside 0 to 2: for example 3 or -1 shows the box,
            // while 0, 1 or 2 collapses it.
            this.CheckBox_RemoveError.Visibility = CoreClient.Current.ServiceState > 2 || 
                CoreClient.Current.ServiceState < 0 ? Visibility.Visible : Visibility.Collapsed;
            this.CheckBox_RemoveAllError.Visibility = CoreClient.Current.ServiceState > 2 || 
                CoreClient.Current.ServiceState < 0 ? Visibility.Visible : Visibility.Collapsed;


            // 方案名称
            this.TextEditor_PlanNick.Text = CoreClient.Current.PlanQunFaFormatManager.PlanNick;
            // 标题与结尾句
            this.TextEditor_TopTitle.Text = CoreClient.Current.PlanQunFaFormatManager.TopTitle;
            this.TextEditor_BottomTip.Text = CoreClient.Current.PlanQunFaFormatManager.BottomTip;
            // 显示最新数据的期数量
            this.NumberEditor_DataCount.Value = CoreClient.Current.PlanQunFaFormatManager.DataCount;
            // 显示所有期数量的数据
            this.CheckBox_ShowLotteryData.IsChecked = CoreClient.Current.PlanQunFaFormatManager.TakeNewLotteryData;
            // 显示方案对次
            this.CheckBox_ShowClycleIndex.IsChecked = CoreClient.Current.PlanQunFaFormatManager.ShowRightIndex;
            // 显示方案状态数据
            this.CheckBox_ShowClycleData.IsChecked = CoreClient.Current.PlanQunFaFormatManager.ShowClycleData;
            // 显示错误数据状态
            this.CheckBox_RemoveError.IsChecked = CoreClient.Current.PlanQunFaFormatManager.RemoveError;
            // The second remove-error box uses the same ServiceState rule for visibility but keeps
            // its own separate value.
            this.CheckBox_RemoveAllError.IsChecked = CoreClient.Current.PlanQunFaFormatManager.RemoveAllError;
            // The three marker texts are copied into the editors unchanged.
            this.TextEditor_RightNick.Text = CoreClient.Current.PlanQunFaFormatManager.RightNick;
            this.TextEditor_ErrorNick.Text = CoreClient.Current.PlanQunFaFormatManager.ErrorNick;
            this.TextEditor_WaitNick.Text = CoreClient.Current.PlanQunFaFormatManager.WaitNick;
            // The two separator strings are edited as free text, so they may hold more than one
            // character.
            this.TextEditor_SplitChar1.Text = CoreClient.Current.PlanQunFaFormatManager.SplitString1;
            this.TextEditor_SplitChar2.Text = CoreClient.Current.PlanQunFaFormatManager.SplitString2;
            // 发送延迟
            this.NumberEditor_SendDelay.Value = CoreClient.Current.PlanQunFaFormatManager.SendDelay;
        }

        /// <summary>
        /// 点击了确定按钮
        /// </summary>
        private void Button_Ok_Click(object sender, RoutedEventArgs e)
        {
            // 方案名称
            CoreClient.Current.PlanQunFaFormatManager.PlanNick = this.TextEditor_PlanNick.Text;
            // 标题与结尾句
            CoreClient.Current.PlanQunFaFormatManager.TopTitle = this.TextEditor_TopTitle.Text;
            // Texts are written back exactly as typed, with no trimming or checks.
            CoreClient.Current.PlanQunFaFormatManager.BottomTip = this.TextEditor_BottomTip.Text;
            // 显示最新数据的期数量
            CoreClient.Current.PlanQunFaFormatManager.DataCount = (int)this.NumberEditor_DataCount.Value;
            // 显示所有期数量的数据
            CoreClient.Current.PlanQunFaFormatManager.TakeNewLotteryData = this.CheckBox_ShowLotteryData.IsChecked.Value;
            // 显示方案对次
            CoreClient.Current.PlanQunFaFormatManager.ShowRightIndex = this.CheckBox_ShowClycleIndex.IsChecked.Value;
            // 显示方案状态数据
            CoreClient.Current.PlanQunFaFormatManager.ShowClycleData = this.CheckBox_ShowClycleData.IsChecked.Value;
            // 显示错误数据状态
            CoreClient.Current.PlanQunFaFormatManager.RemoveError = this.CheckBox_RemoveError.IsChecked.Value;
            // IsChecked.Value needs each box to hold true or false; a null, indeterminate state
            // would throw here before the remaining settings are saved.
            CoreClient.Current.PlanQunFaFormatManager.RemoveAllError = this.CheckBox_RemoveAllError.IsChecked.Value;
            CoreClient.Current.PlanQunFaFormatManager.RightNick = this.TextEditor_RightNick.Text;
            CoreClient.Current.PlanQunFaFormatManager.ErrorNick = this.TextEditor_ErrorNick.Text;
            CoreClient.Current.PlanQunFaFormatManager.WaitNick = this.TextEditor_WaitNick.Text;
            CoreClient.Current.PlanQunFaFormatManager.SplitString1 = this.TextEditor_SplitChar1.Text;
            CoreClient.Current.PlanQunFaFormatManager.SplitString2 = this.TextEditor_SplitChar2.Text;
            // 发送延迟
            CoreClient.Current.PlanQunFaFormatManager.SendDelay = (int)this.NumberEditor_SendDelay.Value;


            // Reached only after every setting is stored. Both number editors were cast to int
            // above, which drops any fractional part, so 2.7 is saved as 2.
            this.DialogResult = true;
        }
        /// <summary>
        /// 点击了取消按钮
        /// </summary>
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Nothing was written to the manager, so cancelling leaves the settings as they were.
            this.DialogResult = false;
        }
    }
}
