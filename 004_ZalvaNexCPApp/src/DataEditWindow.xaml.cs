/*
 * Provides a dialog for entering a new draw record for the current lottery or editing an existing
 * one. When built with a LotteryData it runs in edit mode: on Loaded the term is shown read-only
 * and one NumberEditor is created per number slot of the current lottery, filled from the record
 * or left blank. The OK handler reads those editors back by position and builds a fresh
 * LotteryData. It passes that record to the data manager's NewData or EditData and closes only
 * when the call reports Result 1.
 */
using System;
using System.Linq;
using ZalvaNex.Controls;
using System.Windows;
using System.Windows.Controls;
using ZalvaNex.DataEngine;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// DataEditWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DataEditWindow : RGBRibbonWindow
    {
        /// <summary>
        /// Null in create mode; in edit mode, the record that prefills the editors and whose
        /// TermDate is carried over on save.
        /// </summary>
        LotteryData _sourceData;
        public DataEditWindow()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(DataEditWindow_Loaded);
        }

        /// <summary>
        /// Chains to the parameterless constructor so components and the Loaded handler are set up;
        /// the number editors are built later, in Loaded.
        /// </summary>
        public DataEditWindow(LotteryData data)
            :this()
        {
            _sourceData = data;
        }

        void DataEditWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (_sourceData != null)
            {
                NumberEditor_DataTerm.Value = _sourceData.Term;
                // The term identifies the record being edited, so it is locked; the edit branch of
                // the OK handler therefore skips the empty-term check.
                NumberEditor_DataTerm.IsReadOnly = true;
                this.Title = "修改开奖数据";
            }

            // Editors are appended in NumberInfos order, so child i of DataEditContainer
            // corresponds to number slot i; the OK handler relies on this positional match when
            // reading values back.
            for (int i = 0; i < CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberInfos.Count; i++)
            {
                NumberEditor editor = new NumberEditor()
                {
                    MinValue = CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberInfos[i].MinValue,
                    MaxValue = CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberInfos[i].MaxValue,
                    Mask = "#####",
                    AllowNullInput = true,
                    ToolTip = CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberInfos[i].Name,
                    Width = 50,
                    Margin = new Thickness(0, 5, 10, 0)
                };
                DataEditContainer.Children.Add(editor);
                if (_sourceData != null)
                {
                    // Expects the record's Data to hold at least as many entries as the current
                    // lottery has number slots.
                    editor.Value = _sourceData.Data[i].Value;
                }
                else
                {
                    // Blank text leaves the editor empty, which the OK handler detects as a NaN
                    // Value.
                    editor.Text = "";
                }
            }
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            if (_sourceData == null)
            {
                // With AllowNullInput set, an empty editor reports NaN, so NaN here means no term
                // was typed.
                if (Double.IsNaN(NumberEditor_DataTerm.Value))
                {
                    RGBMessageBox.Show("请输入开奖数据期数", "错误提示", this, RGBMesType.Error, RGBMesButtons.OK);
                    NumberEditor_DataTerm.Focus();
                    return;
                }

                NumberEditor numberEditor = DataEditContainer.Children.Cast<NumberEditor>().FirstOrDefault(x => Double.IsNaN(x.Value));
                if (numberEditor != null)
                {
                    RGBMessageBox.Show( numberEditor.ToolTip.ToString() + "数据不能为空", "错误提示", this, RGBMesType.Error, RGBMesButtons.OK);
                    numberEditor.Focus();
                    return;
                }

                // The cast drops any fractional part of the editor value.
                int term = (int)NumberEditor_DataTerm.Value;
                // New records are stamped with the current time as their draw date.
                LotteryData data = new LotteryData()
                {
                    Term = term,
                    TermDate = DateTime.Now
                };
                DataVector[] nums = new DataVector[CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberInfos.Count];
                for (int i = 0; i < nums.Length; i++)
                {
                    var ne = DataEditContainer.Children[i] as NumberEditor;
                    nums[i] = new DataVector()
                    {
                        Value = (float)ne.Value
                    };
                }
                data.Data = nums;

                // Any Result other than 1 counts as failure: Remarks is shown and the dialog stays
                // open with its input intact.
                ObjectResult res = CoreClient.Current.DataManager.NewData(data);
                if (res.Result != 1)
                {
                    RGBMessageBox.Show(res.Remarks, "错误提示", this, RGBMesType.Error, RGBMesButtons.OK);
                    return;
                }
            }
            else
            {
                NumberEditor numberEditor = DataEditContainer.Children.Cast<NumberEditor>().FirstOrDefault(x => Double.IsNaN(x.Value));
                if (numberEditor != null)
                {
                    RGBMessageBox.Show( numberEditor.ToolTip.ToString() + "数据不能为空", "错误提示", this, RGBMesType.Error, RGBMesButtons.OK);
                    numberEditor.Focus();
                    return;
                }
                int term = (int)NumberEditor_DataTerm.Value;
                // Editing keeps the original TermDate instead of restamping it.
                LotteryData data = new LotteryData()
                {
                    Term = term,
                    TermDate = _sourceData.TermDate
                };
                DataVector[] nums = new DataVector[CoreClient.Current.LotteryManager.CurrentLotteryInfo.NumberInfos.Count];
                for (int i = 0; i < nums.Length; i++)
                {
                    var ne = DataEditContainer.Children[i] as NumberEditor;
                    nums[i] = new DataVector()
                    {
                        Value = (float)ne.Value
                    };
                }
                data.Data = nums;

                ObjectResult res = CoreClient.Current.DataManager.EditData(data);
                if (res.Result != 1)
                {
                    RGBMessageBox.Show(res.Remarks, "错误提示", this, RGBMesType.Error, RGBMesButtons.OK);
                    return;
                }
            }

            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true; Cancel does the same with false.
            DialogResult = true;
        }

        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
