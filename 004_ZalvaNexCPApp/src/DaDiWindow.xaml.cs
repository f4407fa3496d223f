/*
 * Lets the user load two collections of number groups, A and B, and combine them by intersection,
 * symmetric difference, difference or union. The result can then be paged, exported, copied or fed
 * back in as A or B. Each collection is a list of byte lists shown 1000 groups per page through
 * its own pager and text editor. LoadData_A, LoadData_B and UpdateResultData each store a list,
 * set the page count and count label, and then redraw the current page. The set operations compare
 * groups with DataContains on a background thread and hand the result back to the UI thread
 * through the Dispatcher, while parsing and formatting text is left to GroupDataComponent.
 */
using System.Windows.Forms;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    public partial class DaDiWindow : RGBRibbonWindow
    {
        //数据源A B
        private List<List<byte>> _data_A;
        /// <summary>
        /// Either source may be null when nothing is loaded, or empty, and each set operation
        /// rejects both cases before computing.
        /// </summary>
        private List<List<byte>> _data_B;

        //计算结果
        private List<List<byte>> _data;

        public DaDiWindow()
        {
            InitializeComponent();
        }

        #region 计算方法

        /// <summary>
        /// Accepts null to clear side A. The page count is a ceiling division: 2500 groups give
        /// (2500 + 999) / 1000 = 3 pages, 1000 groups give 1, and an empty list gives 0. The page
        /// handler is then called directly with null arguments, so the editor is redrawn even if
        /// the pager raises no event.
        /// </summary>
        public void LoadData_A(List<List<byte>> data)
        {
            _data_A = data;

            if (_data_A != null)
            {
                PageController_Result_A.PageCount = (_data_A.Count + 999) / 1000;
                TextBlock_DadiCount_A.Text = _data_A.Count.ToString() + " 组号码";
            }
            else
            {
                PageController_Result_A.PageCount = 0;
                TextBlock_DadiCount_A.Text = "";
            }

            PageController_Result_A_PageChanged(null, null);
        }

        /// <summary>
        /// Mirrors LoadData_A for side B, using its own pager, label and editor.
        /// </summary>
        public void LoadData_B(List<List<byte>> data)
        {
            _data_B = data;

            if (_data_B != null)
            {
                PageController_Result_B.PageCount = (_data_B.Count + 999) / 1000;
                TextBlock_DadiCount_B.Text = _data_B.Count.ToString() + " 组号码";
            }
            else
            {
                PageController_Result_B.PageCount = 0;
                TextBlock_DadiCount_B.Text = "";
            }

            PageController_Result_B_PageChanged(null, null);
        }

        /// <summary>
        /// Follows the same steps as LoadData_A for the result. Passing null clears the result
        /// view, which the ToA and ToB buttons rely on.
        /// </summary>
        private void UpdateResultData(List<List<byte>> data)
        {
            _data = data;

            if (_data != null)
            {
                PageController_Result.PageCount = (_data.Count + 999) / 1000;
                TextBlock_DadiCount.Text = _data.Count.ToString() + " 组号码";
            }
            else
            {
                PageController_Result.PageCount = 0;
                TextBlock_DadiCount.Text = "";
            }

            PageController_Result_PageChanged(null, null);
        }

        /// <summary>
        /// Returns null when the dialog is cancelled, and otherwise the whole file as text.
        /// StreamReader detects a byte-order mark and otherwise reads UTF-8.
        /// </summary>
        private string LoadDaDiDataFromFile()
        {
            var dialog = new OpenFileDialog();
            dialog.Title = "选择大底数据文件";

            string fileContent = null;

            if (dialog.ShowDialog() == DialogResult.OK)
            {
                using (var stream = dialog.OpenFile())
                {
                    using (var sRdr = new StreamReader(stream))
                    {
                        fileContent = sRdr.ReadToEnd();
                    }
                }
            }

            return fileContent;
        }

        /// <summary>
        /// Formats every result group, not just the current page, for export and copy. It returns
        /// an empty string when there is no result, and both callers treat that as no data.
        /// </summary>
        private string GetResultDataString()
        {
            // The field is read once into a local, so the check and the formatting use the same
            // list.
            var data = _data;

            if (data == null || data.Count == 0) return "";

            int startIndex = 0;
            int endIndex = data.Count;

            //生成数据
            var sb = GroupDataComponent.GetGroupData(data, startIndex, endIndex);

            return sb.ToString();
        }

        private bool DataContains(List<List<byte>> dataSource, List<byte> dataItem)
        {
            // Linear scan that skips stored groups of a different length, compares the rest
            // position by position and stops at the first full match. Every set operation calls this once
            // per group, so 10000 groups against 10000 groups cost about 100 million group
            // comparisons, which is why the operations run off the UI thread.
            foreach (var item in dataSource)
            {
                if (item.Count != dataItem.Count) continue;
                bool flag = true;
                for (int i = 0; i < item.Count; i++)
                {
                    if (item[i] != dataItem[i])
                    {
                        flag = false;
                        break;
                    }
                }
                if (flag) return true;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Intersection keeps each group of A that also occurs in B, in A's order. Duplicates in A
        /// are all kept, so A = {1,2},{1,2},{3} and B = {1,2} give {1,2},{1,2}.
        /// </summary>
        private void Button_QiuJiaoJi_Click(object sender, RoutedEventArgs e)
        {
            // All four operations require both sides to be loaded and non-empty, including
            // difference and union.
            if (_data_A == null || _data_A.Count == 0)
            {
                RGBMessageBox.Show("A区大底的数据不能为空！");
                return;
            }

            if (_data_B == null || _data_B.Count == 0)
            {
                RGBMessageBox.Show("B区大底的数据不能为空！");
                return;
            }

            Action action = () =>
            {
                var data = new List<List<byte>>();

                foreach (var item in _data_A)
                {
                    if (DataContains(_data_B, item))
                    {
                        data.Add(item);
                    }
                }

                // Controls may only be touched on the UI thread, so the result and the busy
                // indicator are set through the Dispatcher.
                Dispatcher.BeginInvoke((Action)delegate()
                {
                    UpdateResultData(data);
                    ProgressIndicatorMain.IsIndicating = false;
                });
            };

            ProgressIndicatorMain.IsIndicating = true;
            // Delegate.BeginInvoke runs the lambda on a thread-pool thread. The indicator is
            // switched on before that call, so it is showing before the work starts.
            action.BeginInvoke(null, null);
        }

        /// <summary>
        /// Symmetric difference takes the groups of A missing from B, then the groups of B missing
        /// from A. With A = {1},{2} and B = {2},{3}, the result is {1},{3}, and duplicates within
        /// one side are not removed.
        /// </summary>
        private void Button_QuJiaoJi_Click(object sender, RoutedEventArgs e)
        {
            if (_data_A == null || _data_A.Count == 0)
            {
                RGBMessageBox.Show("A区大底的数据不能为空！");
                return;
            }

            if (_data_B == null || _data_B.Count == 0)
            {
                RGBMessageBox.Show("B区大底的数据不能为空！");
                return;
            }

            Action action = () =>
            {
                var data = new List<List<byte>>();

                foreach (var item in _data_A)
                {
                    if (!DataContains(_data_B, item))
                    {
                        data.Add(item);
                    }
                }

                foreach (var item in _data_B)
                {
                    if (!DataContains(_data_A, item))
                    {
                        data.Add(item);
                    }
                }

                Dispatcher.BeginInvoke((Action)delegate()
                {
                    UpdateResultData(data);
                    ProgressIndicatorMain.IsIndicating = false;
                });
            };

            ProgressIndicatorMain.IsIndicating = true;
            action.BeginInvoke(null, null);
        }

        /// <summary>
        /// Difference A minus B runs only the first loop of the symmetric difference, so groups
        /// found only in B are dropped.
        /// </summary>
        private void Button_QiuChaJi_Click(object sender, RoutedEventArgs e)
        {
            if (_data_A == null || _data_A.Count == 0)
            {
                RGBMessageBox.Show("A区大底的数据不能为空！");
                return;
            }

            if (_data_B == null || _data_B.Count == 0)
            {
                RGBMessageBox.Show("B区大底的数据不能为空！");
                return;
            }

            Action action = () =>
            {
                var data = new List<List<byte>>();

                foreach (var item in _data_A)
                {
                    if (!DataContains(_data_B, item))
                    {
                        data.Add(item);
                    }
                }

                Dispatcher.BeginInvoke((Action)delegate()
                {
                    UpdateResultData(data);
                    ProgressIndicatorMain.IsIndicating = false;
                });
            };

            ProgressIndicatorMain.IsIndicating = true;
            action.BeginInvoke(null, null);
        }

        /// <summary>
        /// Union without duplicates checks each group against the result built so far, so A =
        /// {1},{1},{2} and B = {2},{3} give {1},{2},{3}. Because the result grows while it is
        /// searched, the cost rises with the square of the total group count.
        /// </summary>
        private void Button_QiuBingJi_Click(object sender, RoutedEventArgs e)
        {
            if (_data_A == null || _data_A.Count == 0)
            {
                RGBMessageBox.Show("A区大底的数据不能为空！");
                return;
            }

            if (_data_B == null || _data_B.Count == 0)
            {
                RGBMessageBox.Show("B区大底的数据不能为空！");
                return;
            }

            Action action = () =>
            {
                var data = new List<List<byte>>();

                foreach (var item in _data_A)
                {
                    if (!DataContains(data, item))
                    {
                        data.Add(item);
                    }
                }

                foreach (var item in _data_B)
                {
                    if (!DataContains(data, item))
                    {
                        data.Add(item);
                    }
                }

                Dispatcher.BeginInvoke((Action)delegate()
                {
                    UpdateResultData(data);
                    ProgressIndicatorMain.IsIndicating = false;
                });
            };

            ProgressIndicatorMain.IsIndicating = true;
            action.BeginInvoke(null, null);
        }

        /// <summary>
        /// Imports side A. A cancelled dialog or blank file does nothing, and a null parse result
        /// is reported as a format error, leaving the current A data unchanged.
        /// </summary>
        private void Button_A_Import_Click(object sender, RoutedEventArgs e)
        {
            //从数据文件中加载
            var content = LoadDaDiDataFromFile();
            if (string.IsNullOrWhiteSpace(content)) return;

            //解析数据
            var data = GroupDataComponent.ParseGroupData(content);
            if (data == null)
            {
                RGBMessageBox.Show("文件中的数据格式错误！建议文件中的数据格式尽量跟缩水组号中的结果格式一致。");
                return;
            }

            //加载数据
            LoadData_A(data);
        }

        /// <summary>
        /// Works like the A import but replaces side B.
        /// </summary>
        private void Button_B_Import_Click(object sender, RoutedEventArgs e)
        {
            //从数据文件中加载
            var content = LoadDaDiDataFromFile();
            if (string.IsNullOrWhiteSpace(content)) return;

            //解析数据
            var data = GroupDataComponent.ParseGroupData(content);
            if (data == null)
            {
                RGBMessageBox.Show("文件中的数据格式错误！建议文件中的数据格式尽量跟缩水组号中的结果格式一致。");
                return;
            }

            //加载数据
            LoadData_B(data);
        }

        /// <summary>
        /// The save dialog proposes the app name plus a fixed suffix as the file name and filters
        /// for .txt files.
        /// </summary>
        private void Button_Export_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog sfDialog = new SaveFileDialog
            {
                FileName = CoreApp.Current.AppName + "_组号数据",
                Filter = "文本文档(*.txt)|*.txt",
            };

            if (sfDialog.ShowDialog() == DialogResult.OK)
            {
                string filePath = sfDialog.FileName;
                string content = GetResultDataString();
                // The result is checked only after a file has been chosen, so an empty result
                // shows a message and writes nothing.
                if (string.IsNullOrEmpty(content))
                {
                    RGBMessageBox.Show("没有任何数据！");
                    return;
                }

                // StreamWriter with a path overwrites any existing file and writes UTF-8 without a
                // byte-order mark.
                using (StreamWriter sWriter = new StreamWriter(filePath))
                {
                    sWriter.Write(content);
                }
            }
        }

        private void Button_Copy_Click(object sender, RoutedEventArgs e)
        {
            var content = GetResultDataString();

            if (string.IsNullOrEmpty(content))
            {
                RGBMessageBox.Show("没有任何数据！");
                return;
            }

            //复制到剪贴板
            try
            {
                // Passing true keeps the text on the clipboard after the app exits. The call tries
                // 3 times, 100 ms apart, before throwing, and the catch turns that into an error
                // message.
                System.Windows.Forms.Clipboard.SetDataObject(content, true, 3, 100);
            }
            catch (Exception ex)
            {
                RGBMessageBox.Show("复制失败：剪贴板被其他线程或应用程序占用。\n" + ex.Message, "信息提示", null, RGBMesType.错误);
            }
        }

        /// <summary>
        /// Moves the result into side A and clears the result view, so it can serve as input to the
        /// next operation. A null result clears A.
        /// </summary>
        private void Button_ToA_Click(object sender, RoutedEventArgs e)
        {
            LoadData_A(_data);
            UpdateResultData(null);
        }

        /// <summary>
        /// Works like ToA but targets side B.
        /// </summary>
        private void Button_ToB_Click(object sender, RoutedEventArgs e)
        {
            LoadData_B(_data);
            UpdateResultData(null);
        }

        #region 页码变化

        /// <summary>
        /// Shows the current page of A. Page 3 of 2500 groups gives startIndex 2000 and endIndex
        /// 2500, because endIndex is clamped to the count, so the last page may be short.
        /// </summary>
        private void PageController_Result_A_PageChanged(object sender, PageChangedEventArgs e)
        {
            var data = _data_A;
            var editor = this.TextEditor_A;
            var pController = this.PageController_Result_A;

            if (data != null  && data.Count != 0)
            {
                int startIndex = (pController.CurrentPage - 1) * 1000;
                int endIndex = (data.Count < (startIndex + 1000)) ? data.Count : (startIndex + 1000);

                //生成数据
                var sb = GroupDataComponent.GetGroupData(data, startIndex, endIndex);

                editor.Text = sb.ToString();
            }
            else
            {
                editor.Text = "";
            }
        }

        /// <summary>
        /// Uses the same paging for side B.
        /// </summary>
        private void PageController_Result_B_PageChanged(object sender, PageChangedEventArgs e)
        {
            var data = _data_B;
            var editor = this.TextEditor_B;
            var pController = this.PageController_Result_B;

            if (data != null  && data.Count != 0)
            {
                int startIndex = (pController.CurrentPage - 1) * 1000;
                int endIndex = (data.Count < (startIndex + 1000)) ? data.Count : (startIndex + 1000);

                //生成数据
                var sb = GroupDataComponent.GetGroupData(data, startIndex, endIndex);

                editor.Text = sb.ToString();
            }
            else
            {
                editor.Text = "";
            }
        }

        /// <summary>
        /// Uses the same paging for the result.
        /// </summary>
        private void PageController_Result_PageChanged(object sender, PageChangedEventArgs e)
        {
            var data = _data;
            var editor = this.TextEditor_Data;
            var pController = this.PageController_Result;

            if (data != null && data.Count != 0)
            {
                int startIndex = (pController.CurrentPage - 1) * 1000;
                int endIndex = (data.Count < (startIndex + 1000)) ? data.Count : (startIndex + 1000);

                //生成数据
                var sb = GroupDataComponent.GetGroupData(data, startIndex, endIndex);

                editor.Text = sb.ToString();
            }
            else
            {
                editor.Text = "";
            }
        }

        #endregion
    }
}
