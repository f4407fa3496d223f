/*
 * Holds two lists of number groups, A and B, plus a result list, and shows each in its own text
 * editor at 1000 groups per page. Groups are loaded by parsing a text file for the current play
 * type, or by moving the result into A or B. Each set operation checks that both sides are
 * non-empty, then builds a new list on a thread-pool task and passes it back to the UI thread
 * through the Dispatcher into UpdateResultData. The three load and update methods share one
 * pattern: store the list, reset the page count and count label, then call the matching page
 * handler directly to redraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

using ZalvaNex.Controls;

namespace ZalvaNex.CP.App {
    /// <summary>
    /// 大底合并/排重窗口
    /// </summary>
    public partial class DaDiWindow : RGBWindow {
        #region 构造及析构函数

        /// <summary>
        /// Chains to the other constructor with null, so CurrentPlayType stays null for windows
        /// built this way and is passed as null to every GroupDataComponent call.
        /// </summary>
        public DaDiWindow()
            : this(null) {

        }

        public DaDiWindow(LotteryPlayType playType) {
            InitializeComponent();
            CurrentPlayType = playType;
        }

        #endregion

        #region 属性及字段


        /// <summary>
        /// 实际数据A字段
        /// </summary>
        private List<List<byte>> _data_A;

        /// <summary>
        /// 实际数据B字段
        /// </summary>
        private List<List<byte>> _data_B;

        /// <summary>
        /// 实际结果数据字段
        /// </summary>
        private List<List<byte>> _data;

        /// <summary>
        /// 当前玩法参数
        /// </summary>
        public LotteryPlayType CurrentPlayType { get; private set; }

        #endregion

        #region 辅助方法

        /// <summary>
        /// 设置当前A区数据
        /// </summary>
        /// <param name="data">数据</param>
        public void LoadData_A(List<List<byte>> data) {
            // The list is kept by reference, not copied, and the set operations later read it from
            // a worker thread.
            _data_A = data;
            if (_data_A != null) {
                // Ceiling division: 2500 groups gives (2500 + 999) / 1000 = 3 pages, 1000 gives
                // exactly 1, and an empty list gives 0.
                PageController_Result_A.PageCount = (_data_A.Count + 999) / 1000;
                TextBlock_DadiCount_A.Text = _data_A.Count.ToString() + " 组号码";
            }
            else {
                PageController_Result_A.PageCount = 0;
                TextBlock_DadiCount_A.Text = "";
            }
            // The handler ignores sender and e, so calling it with nulls just redraws the page the
            // controller currently shows.
            PageController_Result_A_PageChanged(null, null);
        }

        /// <summary>
        /// 设置当前B区数据
        /// </summary>
        /// <param name="data">数据</param>
        public void LoadData_B(List<List<byte>> data) {
            // Mirrors LoadData_A for the B list, editor and page controller.
            _data_B = data;
            if (_data_B != null) {
                PageController_Result_B.PageCount = (_data_B.Count + 999) / 1000;
                TextBlock_DadiCount_B.Text = _data_B.Count.ToString() + " 组号码";
            }
            else {
                PageController_Result_B.PageCount = 0;
                TextBlock_DadiCount_B.Text = "";
            }
            PageController_Result_B_PageChanged(null, null);
        }

        /// <summary>
        /// 更新结果数据
        /// </summary>
        /// <param name="data">结果数据</param>
        private void UpdateResultData(List<List<byte>> data) {
            // Reached from each set operation's Dispatcher callback with a new list, and from the
            // move-to-A/B buttons with null to clear the result.
            _data = data;
            if (_data != null) {
                PageController_Result.PageCount = (_data.Count + 999) / 1000;
                TextBlock_DadiCount.Text = _data.Count.ToString() + " 组号码";
            } else {
                PageController_Result.PageCount = 0;
                TextBlock_DadiCount.Text = "";
            }
            PageController_Result_PageChanged(null, null);
        }

        /// <summary>
        /// 从文件中加载大底数据
        /// </summary>
        /// <returns>大底数据</returns>
        private string LoadDaDiDataFromFile() {
            // A WinForms dialog used from WPF; if it is cancelled, data stays null, and callers
            // treat that like an empty file through IsNullOrWhiteSpace.
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.Title = "选择大底数据文件";

            string data = null;

            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                // Reads the whole file into one string; disposing the reader also closes the
                // stream returned by OpenFile.
                using (System.IO.StreamReader sr = new System.IO.StreamReader(dialog.OpenFile())) {
                    data = sr.ReadToEnd();
                }
            }

            return data;
        }

        /// <summary>
        /// 获取结果数据字符串形式
        /// </summary>
        /// <returns>字符串形式的结果数据</returns>
        private string GetResultDataString() {
            // Unlike the page handlers, this formats every group in _data, not one page, so export
            // and copy get the whole result; an empty result gives "", which both callers report
            // as no data.
            if (_data == null || _data.Count == 0)
                return "";
            int begin = 0;
            int end = _data.Count;
            return GroupDataComponent.GetGroupData(_data, begin, end, CurrentPlayType).ToString();
        }

        /// <summary>
        /// 检查数据集合中是否包含某项数据
        /// </summary>
        /// <param name="dataSource">源数据</param>
        /// <param name="dataItem">需要查询的数据项</param>
        /// <returns>是否包含的检查结果</returns>
        private bool DataContains(List<List<byte>> dataSource, List<byte> dataItem) {
            // Skips source items of another length and compares the rest element by element. The
            // search is linear, so each set operation costs about |A|×|B|.
            foreach (var item in dataSource) {
                if (item.Count != dataItem.Count) continue;
                // Elements are compared by position: [1,2,3] against [1,2,4] stops at index 2 and
                // moves on, and [3,2,1] never matches [1,2,3].
                bool isEquals = true;
                for (int index = 0; index < item.Count; index++) {
                    if (item[index] != dataItem[index]) {
                        isEquals = false;
                        break;
                    }
                }
                if (isEquals)
                    return true;
            }

            return false;
        }

        #endregion

        #region 合并方法事件处理程序

        private void Button_QiuJiaoJi_Click(object sender, RoutedEventArgs e) {
            // Both checks run on the UI thread before any work starts, so an empty side only shows
            // a message and leaves the result unchanged.
            if (_data_A == null || _data_A.Count == 0) {
                RGBMessageBox.Show("A区大底的数据不能为空！", "信息提示");
                return;
            }
            else if (_data_B == null || _data_B.Count == 0) {
                RGBMessageBox.Show("B区大底的数据不能为空！", "信息提示");
                return;
            }

            // Runs on a thread-pool thread; only the Dispatcher
            // callback may touch controls. Duplicates inside A stay duplicated in the result.
            Action action = new Action(() => {
                // resultData is local to the task and reaches the window only through the
                // BeginInvoke below.
                List<List<byte>> resultData = new List<List<byte>>();
                foreach (var item in _data_A) {
                    if (this.DataContains(_data_B, item)) {
                        resultData.Add(item);
                    }
                }
                // BeginInvoke queues the update and the indicator reset on the UI thread, because
                // UpdateResultData sets control properties.
                this.Dispatcher.BeginInvoke(new Action(() => {
                    this.UpdateResultData(resultData);
                    ProgressIndicatorMain.IsIndicating = false;
                }));
            });
            // The indicator is switched on before Task.Run, so the worker cannot clear it before
            // it is set.
            ProgressIndicatorMain.IsIndicating = true;
            System.Threading.Tasks.Task.Run(action);
        }

        /// <summary>
        /// Symmetric difference: items of A not found in B, followed by items of B not found in A.
        /// For example, A = {12, 34} and B = {34, 56} give {12, 56}, and duplicates within either
        /// side are kept.
        /// </summary>
        private void Button_QuJiaoJi_Click(object sender, RoutedEventArgs e) {
            if (_data_A == null || _data_A.Count == 0) {
                RGBMessageBox.Show("A区大底的数据不能为空！", "信息提示");
                return;
            }
            else if (_data_B == null || _data_B.Count == 0) {
                RGBMessageBox.Show("B区大底的数据不能为空！", "信息提示");
                return;
            }

            Action action = new Action(() => {
                List<List<byte>> resultData = new List<List<byte>>();
                foreach (var item in _data_A) {
                    if (!this.DataContains(_data_B, item)) {
                        resultData.Add(item);
                    }
                }
                // This second pass searches the full A list, not the result, so the items of B are
                // never compared with each other.
                foreach (var item in _data_B) {
                    if (!this.DataContains(_data_A, item)) {
                        resultData.Add(item);
                    }
                }

                this.Dispatcher.BeginInvoke(new Action(() => {
                    this.UpdateResultData(resultData);
                    ProgressIndicatorMain.IsIndicating = false;
                }));
            });
            ProgressIndicatorMain.IsIndicating = true;
            System.Threading.Tasks.Task.Run(action);
        }

        /// <summary>
        /// One-way difference A minus B; with the example above it gives {12}, in A's order.
        /// </summary>
        private void Button_QiuChaJi_Click(object sender, RoutedEventArgs e) {
            if (_data_A == null || _data_A.Count == 0) {
                RGBMessageBox.Show("A区大底的数据不能为空！", "信息提示");
                return;
            }
            else if (_data_B == null || _data_B.Count == 0) {
                RGBMessageBox.Show("B区大底的数据不能为空！", "信息提示");
                return;
            }

            Action action = new Action(() => {
                List<List<byte>> resultData = new List<List<byte>>();
                foreach (var item in _data_A) {
                    if (!this.DataContains(_data_B, item)) {
                        resultData.Add(item);
                    }
                }

                this.Dispatcher.BeginInvoke(new Action(() => {
                    this.UpdateResultData(resultData);
                    ProgressIndicatorMain.IsIndicating = false;
                }));
            });
            ProgressIndicatorMain.IsIndicating = true;
            System.Threading.Tasks.Task.Run(action);
        }

        private void Button_QiuBingJi_Click(object sender, RoutedEventArgs e) {
            if (_data_A == null || _data_A.Count == 0) {
                RGBMessageBox.Show("A区大底的数据不能为空！", "信息提示");
                return;
            }
            else if (_data_B == null || _data_B.Count == 0) {
                RGBMessageBox.Show("B区大底的数据不能为空！", "信息提示");
                return;
            }

            Action action = new Action(() => {
                List<List<byte>> resultData = new List<List<byte>>();
                foreach (var item in _data_A) {
                    // Searching resultData itself instead of the other list also drops duplicates
                    // inside A and inside B. The example gives {12, 34, 56}, with A's items first,
                    // and the cost grows with the square of the result size.
                    if (!this.DataContains(resultData, item)) {
                        resultData.Add(item);
                    }
                }
                foreach (var item in _data_B) {
                    if (!this.DataContains(resultData, item)) {
                        resultData.Add(item);
                    }
                }

                this.Dispatcher.BeginInvoke(new Action(() => {
                    this.UpdateResultData(resultData);
                    ProgressIndicatorMain.IsIndicating = false;
                }));
            });
            ProgressIndicatorMain.IsIndicating = true;
            System.Threading.Tasks.Task.Run(action);
        }

        #endregion


        #region 文件相关功能

        /// <summary>
        /// A cancelled or blank read returns silently. A null from ParseGroupData means the text
        /// did not parse, and A keeps its previous data.
        /// </summary>
        private void Button_A_Import_Click(object sender, RoutedEventArgs e) {
            string resultFromFile = this.LoadDaDiDataFromFile();
            if (string.IsNullOrWhiteSpace(resultFromFile))
                return;

            var data = GroupDataComponent.ParseGroupData(resultFromFile, this.CurrentPlayType);
            if (data == null) {
                RGBMessageBox.Show("文件中的数据格式错误！建议文件中的数据格式尽量跟缩水组号中的结果格式一致。", "信息提示");
                return;
            }
            this.LoadData_A(data);
        }

        /// <summary>
        /// Same flow as the A import, loading into B.
        /// </summary>
        private void Button_B_Import_Click(object sender, RoutedEventArgs e) {
            string resultFromFile = this.LoadDaDiDataFromFile();
            if (string.IsNullOrWhiteSpace(resultFromFile))
                return;

            var data = GroupDataComponent.ParseGroupData(resultFromFile, this.CurrentPlayType);
            if (data == null) {
                RGBMessageBox.Show("文件中的数据格式错误！建议文件中的数据格式尽量跟缩水组号中的结果格式一致。", "信息提示");
                return;
            }
            this.LoadData_B(data);
        }

        /// <summary>
        /// The save dialog comes before the data check, so an empty result is reported only after a
        /// file name is chosen, and no file is created then.
        /// </summary>
        private void Button_Export_Click(object sender, RoutedEventArgs e) {
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog() {
                FileName = CoreApp.Current.AppName + "_组号数据",
                Filter = "文本文档(*.txt)|*.txt"
            };
            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                string data = this.GetResultDataString();
                if (string.IsNullOrEmpty(data)) {
                    RGBMessageBox.Show("没有任何数据！", "信息提示");
                    return;
                }
                // StreamWriter overwrites an existing file and writes UTF-8 by default.
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(sfd.FileName)) {
                    sw.Write(data);
                }
            }
        }

        private void Button_Copy_Click(object sender, RoutedEventArgs e) {
            string data = this.GetResultDataString();
            if (string.IsNullOrEmpty(data)) {
                RGBMessageBox.Show("没有任何数据！", "信息提示");
                return;
            }

            try {
                // copy = true keeps the text on the clipboard after the application exits, and the
                // call retries 3 times at 100 ms intervals before throwing into the catch below.
                System.Windows.Forms.Clipboard.SetDataObject(data, true, 3, 100);
            }
            catch (Exception err) {
                RGBMessageBox.Show("复制失败：剪贴板被其他线程或应用程序占用。\n" + err.Message, "信息提示", null, RGBMesType.Error);
            }


        }

        #endregion

        #region 按钮事件处理程序

        private void Button_ToA_Click(object sender, RoutedEventArgs e) {
            // A takes the result list itself and the result is then cleared; if the result was
            // null, A is cleared as well.
            this.LoadData_A(_data);
            this.UpdateResultData(null);
        }

        private void Button_ToB_Click(object sender, RoutedEventArgs e) {
            this.LoadData_B(_data);
            this.UpdateResultData(null);
        }

        private void PageController_Result_A_PageChanged(object sender, PageChangedEventArgs e) {
            var data = _data_A;
            var editor = TextEditor_A;
            var page = PageController_Result_A;
            if (data != null && data.Count != 0) {
                // CurrentPage is 1-based: page 3 of 2500 groups gives begin = 2000 and end =
                // min(2500, 3000) = 2500.
                int begin = (page.CurrentPage - 1) * 1000;
                int end = data.Count < begin + 1000 ? data.Count : begin + 1000;
                StringBuilder sb = GroupDataComponent.GetGroupData(data, begin, end, this.CurrentPlayType);
                editor.Text = sb.ToString();
            } else {
                editor.Text = "";
            }
        }

        /// <summary>
        /// Same paging as the A handler, over _data_B.
        /// </summary>
        private void PageController_Result_B_PageChanged(object sender, PageChangedEventArgs e) {
            var data = _data_B;
            var editor = TextEditor_B;
            var page = PageController_Result_B;
            if (data != null && data.Count != 0) {
                int begin = (page.CurrentPage - 1) * 1000;
                int end = data.Count < begin + 1000 ? data.Count : begin + 1000;
                StringBuilder sb = GroupDataComponent.GetGroupData(data, begin, end, this.CurrentPlayType);
                editor.Text = sb.ToString();
            } else {
                editor.Text = "";
            }
        }

        /// <summary>
        /// Same paging as the A handler, over the result list.
        /// </summary>
        private void PageController_Result_PageChanged(object sender, PageChangedEventArgs e) {
            var data = _data;
            var editor = TextEditor_Data;
            var page = PageController_Result;
            if (data != null && data.Count != 0) {
                int begin = (page.CurrentPage - 1) * 1000;
                int end = data.Count < begin + 1000 ? data.Count : begin + 1000;
                StringBuilder sb = GroupDataComponent.GetGroupData(data, begin, end, this.CurrentPlayType);
                editor.Text = sb.ToString();
            } else {
                editor.Text = "";
            }
        }

        #endregion

    }
}
