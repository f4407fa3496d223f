/*
 * A page that holds a base number set as a list of byte rows, imported from a text file, and shows
 * it in an editor 1000 rows per page. LoadData is the single entry point that stores the data,
 * sets the page count and count label, then redraws the current page. Clearing and any change of
 * the current play type both go through LoadData(null), so the data is dropped and the view
 * emptied.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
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
        public DataGroup_BasicDaDiPage()
        {
            InitializeComponent();
            InitForCurrentPlayType();
        }

        private void OnLotteryManager_CurrentPlayTypeChanged()
        {
            InitForCurrentPlayType();
        }

        #region private method

        private void Button_Import_Click(object sender, RoutedEventArgs e)
        {
            // A cancelled dialog returns null, which stops the import here along with empty files.
            var data = LoadDaDiDataFromFile();
            if (string.IsNullOrWhiteSpace(data))
            {
                return;
            }
            // A null result from parsing means the text was not in the expected group format, and
            // the existing data is left untouched.
            var dadiData = GroupDataComponent.ParseGroupData(data);
            if (dadiData == null)
            {
                RGBMessageBox.Show("文件中的数据格式错误！建议文件中的数据格式尽量跟缩水组号中的结果格式一致。", "信息提示", null, RGBMesType.Information, RGBMesButtons.OK);
                return;
            }
            LoadData(dadiData);
        }

        private void Button_Clear_Click(object sender, RoutedEventArgs e)
        {
            var result = RGBMessageBox.Show("确定要清除基础大底数据吗？", "确认提示", Window.GetWindow(this), RGBMesType.Question, RGBMesButtons.YesNo);
            if (result == RGBMesResult.Yes)
            {
                ClearCondition();
            }
        }


        private void PageController_Result_PageChanged(object sender, ZalvaNex.Controls.PageChangedEventArgs e)
        {
            var data = _data;
            var editor = this.TextEditor_Data;
            var thiz = this.PageController_Result;
            if (data != null && data.Count != 0)
            {
                // CurrentPage is treated as 1-based. Example with 2500 rows on page 3: st is 2000
                // and ed is min(2500, 3000) = 2500, so rows 2000 to 2499 are shown.
                int st = (thiz.CurrentPage - 1) * 1000;
                int ed = data.Count < (st + 1000) ? data.Count : (st + 1000);

                StringBuilder dataStr = GroupDataComponent.GetGroupData(data, st, ed);
                editor.Text = dataStr.ToString();

            }
            else
            {
                editor.Text = "";
            }
        }

        private string LoadDaDiDataFromFile()
        {
            // Uses the Windows Forms file dialog; the whole file is read into one string.
            var openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Title = "选择大底数据文件";
            string originDataStr = null;
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                using (Stream stream = openFileDialog.OpenFile())
                using (StreamReader sr = new StreamReader(stream))
                {
                    originDataStr = sr.ReadToEnd();
                }
            }
            return originDataStr;
        }
        #endregion

        #region IPage

        void InitForCurrentPlayType()
        {
            ClearCondition();
        }

        List<List<byte>> _data;
        public void LoadData(List<List<byte>> data)
        {
            _data = data;
            if (_data != null)
            {
                // Rounds up to whole pages: 2500 rows give (2500 + 999) / 1000 = 3 pages, and 0
                // rows give 0.
                PageController_Result.PageCount = (_data.Count + 999) / 1000;
                TextBlock_DadiCount.Text = _data.Count.ToString() + " 组号码";
            }
            else
            {
                PageController_Result.PageCount = 0;
                TextBlock_DadiCount.Text = "";
            }

            // Called directly with null arguments to refresh the editor; the handler reads neither
            // argument.
            PageController_Result_PageChanged(null, null);
        }

        public void ClearCondition()
        {
            LoadData(null);
        }

        public List<List<byte>> GetBasicDaDi()
        {
            // Returns the stored list reference itself, so changes made by the caller affect the
            // data this page shows.
            return _data;
        }

        public bool IsFrozen
        {
            get;
            set;
        }

        public void Release()
        {

        }

        public void NotifyChangedGlobalInfo(GlobalInfoType changeType, params object[] p)
        {
            // Only a play type change is handled; it clears the loaded base data, and other change
            // types are ignored.
            switch (changeType)
            {
                case GlobalInfoType.CurrentPlayTypeChange:
                    OnLotteryManager_CurrentPlayTypeChanged();
                    break;
                default:
                    break;
            }
        }

        public void ApplyChangedGlobalInfo()
        {
        }
        #endregion

    }
}
