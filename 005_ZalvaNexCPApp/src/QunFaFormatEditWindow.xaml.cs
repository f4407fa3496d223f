/*
 * Edits the group-send format settings held by the current client's PlanQunFaFormatManager. The
 * constructor copies each manager value into a control, and the manager is written back only when
 * OK is clicked. Cancel leaves the manager untouched. The two colour borders keep their colour as
 * an "R,G,B" string in Tag, so the colour pickers, the loader and the saver all read and write
 * that same text form. The share-link code is held in _webSafeCode and is saved only on OK.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ZalvaNex.Controls;
using ZalvaNex.Security;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 群发样式编辑窗口
    /// </summary>
    public partial class QunFaFormatEditWindow : RGBWindow
    {
        /// <summary>
        /// 设置节点名称
        /// </summary>
        const string SETTING_NODE_NAME = "QunFaFormatEditWindow";

        /// <summary>
        /// 弹性网址的密码
        /// </summary>
        string _webSafeCode = "";

        /// <summary>
        /// 初始化类<see cref="QunFaFormatEditWindow"/>类的新实例。
        /// </summary>
        public QunFaFormatEditWindow()
        {
            InitializeComponent();
            //如果服务未启用，则不显示“删除所有错误”项
            CheckBox_RemoveError.Visibility = (CoreApp.CurApp.CurClient.ServiceState > 2 || CoreApp.CurApp.CurClient.ServiceState < 0) ? Visibility.Visible : Visibility.Collapsed;
            // Both error checkboxes show only when ServiceState is above 2 or below 0. A state of
            // 3 or -1 shows them, while 0, 1 or 2 collapses them. A collapsed box still has its
            // IsChecked value loaded below and saved on OK.
            CheckBox_RemoveAllError.Visibility = (CoreApp.CurApp.CurClient.ServiceState > 2 || CoreApp.CurApp.CurClient.ServiceState < 0) ? Visibility.Visible : Visibility.Collapsed;

            //低版本不支持网址弹性添加
            if (CoreApp.CurApp.ExtendProperties.AllowWebSendPlan==false || 
                (CoreApp.CurApp.CurClient.ServiceState<4 &&
                CoreApp.CurApp.CurClient.ServiceState >= 0))
            {
                //不显示网址弹性添加设置的界面
                StackPanel_Web.Visibility = Visibility.Collapsed;
            }
        
            // From here to the end of the constructor each control is filled from the manager,
            // field by field. Button_Ok_Click writes the same fields back in the same pairing, so
            // a setting added here also needs a matching line there.
            TextEditor_PlanNick.Text = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.PlanNick;
            TextEditor_TopTitle.Text = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.TopTitle;
            TextEditor_BottomTip.Text= CoreApp.CurApp.CurClient.PlanQunFaFormatManager.BottomTip;

            NumberEditor_DataCount.Value = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.DataCount;
            CheckBox_ShowLotteryDataForHead.IsChecked = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.TakeNewLotteryDataForHead;
            CheckBox_ShowLotteryData.IsChecked = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.TakeNewLotteryData;
            CheckBox_ShowClycleIndex.IsChecked = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.ShowRightIndex;
            CheckBox_ShowClycleData.IsChecked = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.ShowClycleData;


            CheckBox_RemoveError.IsChecked = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.RemoveError;
            CheckBox_RemoveAllError.IsChecked = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.RemoveAllError;
            CheckBox_MarkTime.IsChecked = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.MarkTime;

            TextEditor_RightNick.Text = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.RightNick;
            TextEditor_ErrorNick.Text = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.ErrorNick;
            TextEditor_WaitNick.Text = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.WaitNick;
            TextEditor_SplitChar1.Text = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.SplitString1;
            TextEditor_SplitChar2.Text = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.SplitString2;

            NumberEditor_SendDelay.Value = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.SendDelay;
            NumberEditor_SendFirstDelay.Value = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.SendFirstDelay;

            CheckBox_PictureSend.IsChecked = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.PictureSend;
            NumberEditor_FontSize.Value = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.FontSize;
            NumberEditor_PictureWidth.Value = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.PictureWidth;

            // Tag keeps the raw "R,G,B" text, and the colour pickers and the OK handler read that
            // text rather than the brush. Background shows the same colour built from it.
            BorderEdit_FontColor.Tag = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.FontColor;
            BorderEdit_FontColor.Background = new SolidColorBrush(StyleService.GetColorFromRGB(CoreApp.CurApp.CurClient.PlanQunFaFormatManager.FontColor));//应用颜色


            _webSafeCode = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.WebSafeCode;
            // On load the link is built with GetShareUrl(null), but Button_NewUrl_Click passes the
            // new code instead. The display text joins the link, a line break and a label followed
            // by the stored code.
            TextEditor_PlanWebUrl.Text = CoreApp.CurApp.CurClient.GetShareUrl(null) + "\n\r密码：" + CoreApp.CurApp.CurClient.PlanQunFaFormatManager.WebSafeCode;

            CheckBox_AttachWebUrl.IsChecked = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.AttachWebUrl;
            NumberEditor_WebFontSize.Value = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.WebFontSize;
            BorderEdit_WebFontColor.Tag = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.WebFontColor;
            BorderEdit_WebFontColor.Background = new SolidColorBrush(StyleService.GetColorFromRGB(CoreApp.CurApp.CurClient.PlanQunFaFormatManager.WebFontColor));//应用颜色


            CheckBox_ExportPlan.IsChecked= CoreApp.CurApp.CurClient.PlanQunFaFormatManager.AutoExportPlan;
            TextEditor_ExportPlanPath.Text = CoreApp.CurApp.CurClient.PlanQunFaFormatManager.ExportPlanPath;
            CheckBox_ExportPlan.Checked += new RoutedEventHandler(CheckBox_ExportPlan_Checked);
        }

        /// <summary>
        /// 处理Button_Ok的Click事件。
        /// </summary>
        /// <param name="sender">引发事件的对象。</param>
        /// <param name="e">事件数据。</param>
        private void Button_Ok_Click(object sender, RoutedEventArgs e)
        {
            // Copies every control back into the manager, then closes the window with a true
            // result. IsChecked.Value needs each checkbox to hold true or false, because a null
            // state would throw before DialogResult is set.
            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.PlanNick = TextEditor_PlanNick.Text;

            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.TopTitle = TextEditor_TopTitle.Text;
            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.BottomTip = TextEditor_BottomTip.Text.ToString();
            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.DataCount = (int)NumberEditor_DataCount.Value;
            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.TakeNewLotteryDataForHead = CheckBox_ShowLotteryDataForHead.IsChecked.Value;
            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.TakeNewLotteryData = CheckBox_ShowLotteryData.IsChecked.Value;
            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.ShowRightIndex = CheckBox_ShowClycleIndex.IsChecked.Value;
            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.ShowClycleData = CheckBox_ShowClycleData.IsChecked.Value;

            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.RemoveError = CheckBox_RemoveError.IsChecked.Value;
            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.RemoveAllError = CheckBox_RemoveAllError.IsChecked.Value;
            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.MarkTime = CheckBox_MarkTime.IsChecked.Value;

            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.RightNick = TextEditor_RightNick.Text;
            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.ErrorNick = TextEditor_ErrorNick.Text;
            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.WaitNick = TextEditor_WaitNick.Text;
            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.SplitString1 = TextEditor_SplitChar1.Text;
            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.SplitString2 = TextEditor_SplitChar2.Text;

            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.SendDelay = (int)NumberEditor_SendDelay.Value;
            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.SendFirstDelay = (int)NumberEditor_SendFirstDelay.Value;

            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.PictureSend = CheckBox_PictureSend.IsChecked.Value;
            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.FontSize = (int)NumberEditor_FontSize.Value;
            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.PictureWidth = (int)NumberEditor_PictureWidth.Value;
            // Tag.ToString() stores the "R,G,B" text, either as loaded from the manager or as
            // rebuilt by a colour picker.
            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.FontColor = BorderEdit_FontColor.Tag.ToString();
            // _webSafeCode is either the code loaded in the constructor or the last one made by
            // Button_NewUrl_Click. A code generated and then cancelled is dropped with the window.
            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.WebSafeCode = _webSafeCode;
            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.AttachWebUrl = CheckBox_AttachWebUrl.IsChecked.Value;
            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.WebFontSize = (int)NumberEditor_WebFontSize.Value;
            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.WebFontColor = BorderEdit_WebFontColor.Tag.ToString();

            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.AutoExportPlan = CheckBox_ExportPlan.IsChecked.Value;
            CoreApp.CurApp.CurClient.PlanQunFaFormatManager.ExportPlanPath = TextEditor_ExportPlanPath.Text;
          
            // Setting DialogResult on a window shown as a dialog closes it, and the caller gets
            // true.
            DialogResult = true;
        }

        /// <summary>
        /// 处理BorderEdit_FontColor的MouseLeftButtonDown事件。
        /// </summary>
        /// <param name="sender">引发事件的对象。</param>
        /// <param name="e">事件数据。</param>
        private void BorderEdit_FontColor_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Forms.ColorDialog colorWin = new System.Windows.Forms.ColorDialog();
            // Tag must hold at least three comma-separated numbers from 0 to 255. For example,
            // "255,0,128" splits into 255, 0 and 128, and the picker opens with R=255, G=0, B=128.
            // RemoveEmptyEntries drops empty parts, so "255,,0,128" still gives three numbers.
            // Fewer than three parts, or a value above 255, throws before the dialog opens.
            string[] strc = BorderEdit_FontColor.Tag.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            colorWin.Color = System.Drawing.Color.FromArgb(Convert.ToByte(strc[0]), Convert.ToByte(strc[1]), Convert.ToByte(strc[2]));
            if (colorWin.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The chosen colour is stored again as text with no spaces, so picking pure red
                // gives "255,0,0". That form parses again on the next click and in the OK handler.
                // If the dialog is cancelled, both Tag and Background stay as they were.
                BorderEdit_FontColor.Tag = colorWin.Color.R + "," + colorWin.Color.G + "," + colorWin.Color.B;
                BorderEdit_FontColor.Background = new SolidColorBrush(StyleService.GetColorFromRGB(BorderEdit_FontColor.Tag.ToString()));//应用颜色
            }
        }

        /// <summary>
        /// 处理BorderEdit_WebFontColor的MouseLeftButtonDown事件。
        /// </summary>
        /// <param name="sender">引发事件的对象。</param>
        /// <param name="e">事件数据。</param>
        private void BorderEdit_WebFontColor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Forms.ColorDialog colorWin = new System.Windows.Forms.ColorDialog();
            // Works like the font colour picker but on the web font colour border. The same rule
            // applies: Tag must hold three byte values separated by commas.
            string[] strc = BorderEdit_WebFontColor.Tag.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            colorWin.Color = System.Drawing.Color.FromArgb(Convert.ToByte(strc[0]), Convert.ToByte(strc[1]), Convert.ToByte(strc[2]));
            if (colorWin.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                BorderEdit_WebFontColor.Tag = colorWin.Color.R + "," + colorWin.Color.G + "," + colorWin.Color.B;
                BorderEdit_WebFontColor.Background = new SolidColorBrush(StyleService.GetColorFromRGB(BorderEdit_WebFontColor.Tag.ToString()));//应用颜色
            }
        }

        /// <summary>
        /// 处理Button_cancel的Click事件。
        /// </summary>
        /// <param name="sender">引发事件的对象。</param>
        /// <param name="e">事件数据。</param>
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // A false result closes the dialog without writing anything back, so the manager keeps
            // its earlier values and any new share code is lost.
            DialogResult = false;
        }


        /// <summary>
        /// 处理Button_NewUrl的Click事件。
        /// </summary>
        /// <param name="sender">引发事件的对象。</param>
        /// <param name="e">事件数据。</param>
        private void Button_NewUrl_Click(object sender, RoutedEventArgs e)
        {
            // Makes a 6-character code and shows it with a link built from that code. Nothing
            // reaches the manager until OK copies _webSafeCode across.
            _webSafeCode=Cryptography.GetRandomCode(6);
            TextEditor_PlanWebUrl.Text = CoreApp.CurApp.CurClient.GetShareUrl(_webSafeCode) + "\n\r密码：" + _webSafeCode;
        }

        
        /// <summary>
        /// 处理Button_CopyUrl的Click事件。
        /// </summary>
        /// <param name="sender">引发事件的对象。</param>
        /// <param name="e">事件数据。</param>
        private void Button_CopyUrl_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Copies the whole displayed text, which is the link, the line break and the code
                // line. Any exception from the clipboard is caught and its message shown as a
                // warning, so a failed copy does not end the handler.
                System.Windows.Forms.Clipboard.SetDataObject(TextEditor_PlanWebUrl.Text);
               RGBMessageBox.Show("复制成功！", "信息提示");
            }

            catch (Exception exc)
            {
                RGBMessageBox.Show("复制失败：剪贴板被其他线程或应用程序占用。\n"+ exc.Message, "信息提示",null,RGBMesType.Warning);
            }
        }

        /// <summary>
        /// 处理button_SelectPath的Click事件。
        /// </summary>
        /// <param name="sender">引发事件的对象。</param>
        /// <param name="e">事件数据。</param>
        private void button_SelectPath_Click(object sender, RoutedEventArgs e)
        {
            // A save dialog is used, so the user can name a new .txt file as the export target.
            // The chosen path only fills the text box and is saved to the manager on OK.
            // Cancelling leaves the box as it was.
            System.Windows.Forms.SaveFileDialog ofdFile = new System.Windows.Forms.SaveFileDialog();
            ofdFile.Title = "选择计划数据自动导出的路径";
            ofdFile.Filter = "文本文档(*.txt)|*.txt";
            if (ofdFile.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                TextEditor_ExportPlanPath.Text = ofdFile.FileName;
            }

        }

        /// <summary>
        /// 处理CheckBox_ExportPlan的Checked事件。
        /// </summary>
        /// <param name="sender">引发事件的对象。</param>
        /// <param name="e">事件数据。</param>
        void CheckBox_ExportPlan_Checked(object sender, RoutedEventArgs e)
        {
            // Runs when the export box becomes checked. If no path is set yet, the path dialog is
            // opened straight away by calling the click handler with null arguments, which it does
            // not use.
            if (string.IsNullOrWhiteSpace(TextEditor_ExportPlanPath.Text))
            {
                button_SelectPath_Click(null, null);
            }
            // A path that is still blank means the dialog was cancelled, so the box is unchecked.
            // Auto export therefore cannot be switched on without a path. Unchecking raises
            // Unchecked rather than Checked, so this handler does not run again.
            if (string.IsNullOrWhiteSpace(TextEditor_ExportPlanPath.Text))
            {
                CheckBox_ExportPlan.IsChecked = false;
            }
        }
    }
}
