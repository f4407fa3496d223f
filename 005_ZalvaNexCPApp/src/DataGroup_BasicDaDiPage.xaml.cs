/*
 * Holds a base "big base" (大底) data set of number groups, each a List<byte>, loaded from a
 * user-chosen text file, and shows it read-only in pages of 1000 groups. Import reads the file,
 * parses it with GroupDataComponent.ParseGroupData for the current play type, and passes the
 * result to LoadData. LoadData sets the page count and total label, then redraws the current page
 * by calling the page-changed handler directly. Clearing is LoadData(null). GetBasicDaDi returns
 * the stored list itself to callers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// DataGroup_BasicDaDiPage.xaml 的交互逻辑
    /// </summary>
    public partial class DataGroup_BasicDaDiPage : UserControl, IPage
    {
        /// <summary>
        /// Current data set. It is null after a clear, and every count and page shown is derived
        /// from it.
        /// </summary>
        private List<List<byte>> _data;

        #region 构造函数

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="playType">当前玩法类型</param>
        public DataGroup_BasicDaDiPage(LotteryPlayType playType)
            : base()
        {
            InitializeComponent();
            
            CurrentPlayType = playType;
            InitForCurrentPlayType();
        }

        #endregion

        /// <summary>
        /// 当前玩法类型
        /// </summary>
        public LotteryPlayType CurrentPlayType { get; private set; }

        private void Button_Import_Click(object sender, RoutedEventArgs e)
        {
            var temp = LoadDaDiDataFromFile();
            // A cancelled dialog returns null and an empty file gives "", so both leave the
            // current data untouched.
            if (string.IsNullOrWhiteSpace(temp))
            {
                return;
            }

            var IntValues = GroupDataComponent.ParseGroupData(temp, this.CurrentPlayType);
            // ParseGroupData returning null is treated as a format error, and the existing data
            // stays as it was.
            if (IntValues == null)
            {
                RGBMessageBox.Show("文件中的数据格式错误！建议文件中的数据格式尽量跟缩水组号中的结果格式一致。", "信息提示", null, RGBMesType.Message);
                return;
            }
            LoadData(IntValues);
        }
        private void Button_Clear_Click(object sender, RoutedEventArgs e)
        {
            // Clears only after the user confirms with OK.
            if (RGBMessageBox.Show("确定要清除基础大底数据吗？", "确认提示", Window.GetWindow(this), RGBMesType.Question, RGBMesButtons.OkCancel) == RGBMesResult.Ok)
            {
                this.ClearCondition();
            }
        }

        /// <summary>
        /// Ignores sender and args, so LoadData can call it with nulls to refresh. Pages are
        /// 1-based: page 3 of 2500 groups shows indexes 2000 up to 2500, with the end clamped to
        /// the count.
        /// </summary>
        private void PageController_Result_PageChanged(object sender, PageChangedEventArgs e)
        {
            var data = this._data;
            var editor = this.TextEditor_Data;
            var pageController = this.PageController_Result;
            if (data != null && data.Count != 0)
            {
                int start = (pageController.CurrentPage - 1) * 1000;
                int end = data.Count < start + 1000 ? data.Count : start + 1000;
                var text = GroupDataComponent.GetGroupData(data, start, end, this.CurrentPlayType);
                editor.Text = text.ToString();
            }
            else
            {
                editor.Text = "";
            }
        }

        private string LoadDaDiDataFromFile()
        {
            System.Windows.Forms.OpenFileDialog OpenFileForm = new System.Windows.Forms.OpenFileDialog();
            OpenFileForm.Title = "选择大底数据文件";
            string temp = null;
            // The file is read in full only when the user confirms the dialog. Otherwise null is
            // returned.
            if (OpenFileForm.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                using (System.IO.StreamReader sr = new System.IO.StreamReader(OpenFileForm.OpenFile()))
                {
                    temp = sr.ReadToEnd();
                }
            }
            return temp;
        }

        private void InitForCurrentPlayType()
        {
            this.ClearCondition();
        }

        #region 来自IDataGrooupPage

        public void LoadData(List<List<byte>> data)
        {
            _data = data;
            if (_data != null)
            {
                // Ceiling division, 1000 groups per page. For example, 2500 groups gives 3 pages,
                // 1000 gives 1, and 0 gives 0.
                this.PageController_Result.PageCount = (this._data.Count + 999) / 1000;
                this.TextBlock_DadiCount.Text = this._data.Count.ToString() + " 组号码";
            }
            else
            {
                this.PageController_Result.PageCount = 0;
                this.TextBlock_DadiCount.Text = "";
            }
            // Refreshes the editor for the current page, or empties it when there is no data.
            this.PageController_Result_PageChanged(null, null);
        }

        public void ClearCondition() { LoadData(null); }

        /// <summary>
        /// Returns the stored list, null when nothing is loaded.
        /// </summary>
        public List<List<byte>> GetBasicDaDi() { return _data; }

        #endregion

        #region IPage

        public void NotifyChangedGlobalInfo(GlobalInfoType changeType, params object[] p) { }

        public void ApplyChangedGlobalInfo() { }

        public bool IsFrozen { get; set; }

        public void Release() { }

        #endregion
    }
}
