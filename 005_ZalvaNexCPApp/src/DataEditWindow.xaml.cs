/*
 * Dialog that adds or edits one draw's numbers. The constructor decides how many number editors to
 * build: the configured actual count if one is set, otherwise the lottery's number count. On
 * Loaded it builds one ranged editor for each number definition, then plain editors for any
 * further positions, and fills them when editing existing data. OK checks that every editor holds
 * a value, builds a LotteryData with one value per editor, and sends it to NewData or EditData;
 * the dialog closes only when the call returns Result 1.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using ZalvaNex.Controls;

namespace ZalvaNex.CP.App {
    /// <summary>
    /// 编辑开彩号码窗口
    /// </summary>
    public partial class DataEditWindow : RGBWindow {

        #region 构造函数

        public DataEditWindow() {
            InitializeComponent();

            // The configured count is nullable; when set, it can be larger than the number
            // definitions, which adds extra editors in Loaded.
            if (CoreApp.CurApp.ExtendProperties.ActualLotteryNumberCount == null) {
                _actualLotteryNumberCount = CoreApp.Current.CurrentLotteryInfo.NumberInfos.Count;
            } else {
                _actualLotteryNumberCount = CoreApp.CurApp.ExtendProperties.ActualLotteryNumberCount.Value;
            }

            this.Loaded += new RoutedEventHandler(DataEditWindow_Loaded);
        }

        public DataEditWindow(LotteryData data)
            : this() {
            // this() runs first, so the Loaded handler is attached before _sourceData is set; it
            // still sees the data because Loaded fires later.
            _sourceData = data;
        }

        #endregion

        #region 属性字段

        /// <summary>
        /// 字段_SourceData：要修改的开奖数据
        /// </summary>
        private LotteryData _sourceData;

        private int _actualLotteryNumberCount;

        #endregion

        #region 窗口内部方法

        private void DataEditWindow_Loaded(object sender, RoutedEventArgs e) {
            //加载源数据
            if (_sourceData != null) {
                // The term is locked when editing, so the record passed to EditData keeps the
                // original term.
                NumberEditor_DataTerm.Value = _sourceData.Term;
                NumberEditor_DataTerm.IsReadOnly = true;

                this.Title = "修改开奖数据";
            }

            //生成开奖号码编辑框
            int index = 0;
            // index is declared outside the loop so the second loop continues from the first
            // position that has no number definition.
            for (; index < CoreApp.Current.CurrentLotteryInfo.NumberInfos.Count; index++) {
                NumberEditor editor = new NumberEditor() {
                    UpDownButtonVisibility = Visibility.Collapsed,
                    MinValue = CoreApp.Current.CurrentLotteryInfo.NumberInfos[index].MinValue,
                    MaxValue = CoreApp.Current.CurrentLotteryInfo.NumberInfos[index].MaxValue,
                    Mask = "#####",
                    AllowNullInput = true,
                    ToolTip = CoreApp.Current.CurrentLotteryInfo.NumberInfos[index].Name,
                    Width = 50.0,
                    Margin = new Thickness(0, 5, 10, 0)
                };

                DataEditContainer.Children.Add(editor);

                if (_sourceData != null) {
                    // _sourceData.Data must have at least as many entries as editors are built, or
                    // this indexing throws.
                    editor.Value = _sourceData.Data[index].Value;
                } else {
                    editor.Text = "";
                }
            }

            // Extra editors have a minimum of 0 and no maximum set here; their tooltip is the
            // 1-based position, so index 5 gives 第6位.
            if(index<_actualLotteryNumberCount)
            {
                for (; index < _actualLotteryNumberCount; index++)
                {
                    NumberEditor editor = new NumberEditor()
                    {
                        UpDownButtonVisibility = Visibility.Collapsed,
                        MinValue = 0,
                        Mask = "#####",
                        AllowNullInput = true,
                        ToolTip="第"+(index+1).ToString()+"位",
                        Width = 50.0,
                        Margin = new Thickness(0, 5, 10, 0)
                    };

                    DataEditContainer.Children.Add(editor);

                    if (_sourceData != null)
                    {
                        editor.Value = _sourceData.Data[index].Value;
                    } else
                    {
                        editor.Text = "";
                    }
                }
            }
        }

        #endregion

        #region 按钮事件处理程序

        private void Button_OK_Click(object sender, RoutedEventArgs e) {
            if (_sourceData == null) {
                // With AllowNullInput, an empty editor reports NaN as its value.
                if (double.IsNaN(NumberEditor_DataTerm.Value)) {
                    RGBMessageBox.Show("请输入开奖数据期数", "错误提示", this, RGBMesType.Error);
                    NumberEditor_DataTerm.Focus();
                    return;
                }

                // The cast assumes every child of the container is a NumberEditor; the first empty
                // one is named by its tooltip and focused.
                var errorEditor = DataEditContainer.Children.Cast<NumberEditor>().FirstOrDefault(x => double.IsNaN(x.Value));
                if (errorEditor != null) {
                    RGBMessageBox.Show(errorEditor.ToolTip.ToString() + "数据不能为空", "错误提示", this, RGBMesType.Error);
                    errorEditor.Focus();
                    return;
                }

                // Casting truncates any fractional part the editor might hold.
                int term = (int)NumberEditor_DataTerm.Value;

                // The array size follows the editor count, extra positions included, and a new
                // record is stamped with the current time.
                LotteryData data = new LotteryData(DataEditContainer.Children.Count, null) {
                    Term = term,
                    TermDate = DateTime.Now
                };

                for (int index = 0; index < data.Data.Length; index++) {
                    NumberEditor editor = DataEditContainer.Children[index] as NumberEditor;
                    // Values are stored as float in the record.
                    data.Data[index].Value = (float)editor.Value;
                }

                var mesObj = CoreApp.CurApp.CurClient.DataManager.NewData(data);
                // Any result other than 1 shows Remarks and leaves the dialog open for correction.
                if (mesObj.Result != 1) {
                    RGBMessageBox.Show(mesObj.Remarks, "错误提示", this, RGBMesType.Error);
                    return;
                }
            }
            else {
                // No term check is needed here, because the term was filled from the source data
                // and locked.
                var errorEditor = DataEditContainer.Children.Cast<NumberEditor>().FirstOrDefault(x => double.IsNaN(x.Value));
                if (errorEditor != null) {
                    RGBMessageBox.Show(errorEditor.ToolTip.ToString() + "数据不能为空", "错误提示", this, RGBMesType.Error);
                    errorEditor.Focus();
                    return;
                }

                int term = (int)NumberEditor_DataTerm.Value;

                // The original TermDate is carried over, so editing changes only the numbers.
                LotteryData data = new LotteryData(DataEditContainer.Children.Count, null) {
                    Term = term,
                    TermDate = _sourceData.TermDate
                };

                for (int index = 0; index < data.Data.Length; index++) {
                    NumberEditor editor = DataEditContainer.Children[index] as NumberEditor;
                    data.Data[index].Value = (float)editor.Value;
                }

                var mesObj = CoreApp.CurApp.CurClient.DataManager.EditData(data);
                if (mesObj.Result != 1) {
                    RGBMessageBox.Show(mesObj.Remarks, "错误提示", this, RGBMesType.Error);
                    return;
                }

            }

            // Setting DialogResult closes a window opened with ShowDialog and returns true to the
            // caller.
            this.DialogResult = true;
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = false;
        }

        #endregion

    }
}
