/*
 * Shows a modal message dialog with a title, text, an icon and one of several fixed button sets,
 * and returns which button was pressed. The static Show overloads build the window through the
 * four-argument constructor, pick an owner or fall back to centering on screen, block in
 * ShowDialog, then read MesBoxResult. The constructor writes each button's label and visibility.
 * Result_Click later reads that same label text back to decide the result, so the labels in both
 * places must stay in step.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ZalvaNex.Controls
{
    /// <summary>
    /// RGBMessageBox.xaml 的交互逻辑
    /// </summary>
    public partial class RGBMessageBox : RGBWindow
    {
        /// <summary>
        /// Set only by Result_Click; if the dialog is closed any other way, it keeps the enum's
        /// default value.
        /// </summary>
        private RGBMesResult mesBoxResult;

        /// <summary>
        /// 显示RGB标准自定义消息框
        /// </summary>
        /// <param name="message">消息内容</param>
        /// <param name="title">标题</param>
        /// <param name="mesBoxType">消息框显示图标类型</param>
        /// <param name="mesBoxButtons">消息框显示按钮类型</param>
        /// <returns>返回消息框结果</returns>
        public static RGBMesResult Show(string message, string title = "信息提示", RGBMesType mesBoxType = RGBMesType.None, RGBMesButtons mesBoxButtons = RGBMesButtons.Ok)
        {
            RGBMessageBox rbox = new RGBMessageBox(message, title, mesBoxType, mesBoxButtons);
            // SetOwnerWithCurrentWindow reports through its return value whether an owner was
            // attached; when it returns false, the dialog is centered on the screen instead.
            if (!rbox.SetOwnerWithCurrentWindow()) { rbox.WindowStartupLocation = WindowStartupLocation.CenterScreen; }
            rbox.ShowDialog();

            return rbox.MesBoxResult;
        }

        /// <summary>
        /// 显示RGB标准自定义消息框，居中于指定窗口
        /// </summary>
        public static RGBMesResult Show(string message, string title, Window owner, RGBMesType mesBoxType = RGBMesType.None, RGBMesButtons mesBoxButtons = RGBMesButtons.Ok)
        {
            RGBMessageBox rbox = new RGBMessageBox(message, title, mesBoxType, mesBoxButtons);
            // An explicit owner is used only when it is non-null and visible; otherwise this takes
            // the same fallback path as the first overload.
            if (owner != null && owner.IsVisible) rbox.Owner = owner;
            else if (!rbox.SetOwnerWithCurrentWindow()) { rbox.WindowStartupLocation = WindowStartupLocation.CenterScreen; }
            // ShowDialog blocks until the window closes, so the result read next is already final.
            rbox.ShowDialog();
            return rbox.MesBoxResult;
        }


        /// <summary>
        /// Leaves the message, title, buttons and icon as the markup defines them.
        /// </summary>
        public RGBMessageBox()
        {
            InitializeComponent();
        }

        public RGBMessageBox(string message, string title, RGBMesType mestype, RGBMesButtons gp_mbts)
        {
            InitializeComponent();
            Title = title;
            // A null message leaves whatever text the markup gives tbx_Content.
            if (message != null)
            {
                tbx_Content.Text = message;
            }
            // Three button slots are used. A lone OK goes in the middle slot (button2), two-button
            // sets use the outer slots button1 and button3, and three-button sets fill all three.
            // The first visible button takes focus. Any value not listed falls to the default
            // branch and behaves like Ok.
            switch (gp_mbts)
            {
                case RGBMesButtons.Ok:
                    button2.Content = "确定";
                    button2.Visibility = Visibility.Visible;
                    button2.Focus();
                    break;
                case RGBMesButtons.OkCancel:
                    button1.Content = "确定";
                    button1.Visibility = Visibility.Visible;
                    button3.Content = "取消";
                    button3.Visibility = Visibility.Visible;
                    button1.Focus();
                    break;
                case RGBMesButtons.YesNo:
                    button1.Content = "是";
                    button1.Visibility = Visibility.Visible;
                    button3.Content = "否";
                    button3.Visibility = Visibility.Visible;
                    button1.Focus();
                    break;
                case RGBMesButtons.YesNoCancel:
                    button1.Content = "是";
                    button1.Visibility = Visibility.Visible;
                    button2.Content = "否";
                    button2.Visibility = Visibility.Visible;
                    button3.Content = "取消";
                    button3.Visibility = Visibility.Visible;
                    button1.Focus();
                    break;
                case RGBMesButtons.RetryCancel:
                    button1.Content = "重试";
                    button1.Visibility = Visibility.Visible;
                    button3.Content = "取消";
                    button3.Visibility = Visibility.Visible;
                    button1.Focus();
                    break;
                case RGBMesButtons.AbortRetryIgnore:
                    button1.Content = "中止";
                    button1.Visibility = Visibility.Visible;
                    button2.Content = "重试";
                    button2.Visibility = Visibility.Visible;
                    button3.Content = "忽略";
                    button3.Visibility = Visibility.Visible;
                    button1.Focus();
                    break;
                default:
                    button2.Content = "确定";
                    button2.Visibility = Visibility.Visible;
                    button2.Focus();
                    break;
            }
            // Setting UriSource between BeginInit and EndInit means the source is applied when
            // EndInit runs.
            BitmapImage img = new BitmapImage();
            img.BeginInit();
            // Each icon type maps to a PNG under Themes/Images, given as a relative URI.
            switch (mestype)
            {
                case RGBMesType.None:
                    img.UriSource = new Uri("Themes/Images/Normal.png", UriKind.RelativeOrAbsolute);
                    break;
                case RGBMesType.Ok:
                    img.UriSource = new Uri("Themes/Images/Ok.png", UriKind.RelativeOrAbsolute);
                    break;
                case RGBMesType.Warn:
                    img.UriSource = new Uri("Themes/Images/Warn.png", UriKind.RelativeOrAbsolute);
                    break;
                case RGBMesType.Error:
                    img.UriSource = new Uri("Themes/Images/Error.png", UriKind.RelativeOrAbsolute);
                    break;
                case RGBMesType.Question:
                    img.UriSource = new Uri("Themes/Images/Question.png", UriKind.RelativeOrAbsolute);
                    break;
            }
            img.EndInit();
            this.img_MesLog.Source = img;
        }

        /// <summary>
        /// 消息框返回结果
        /// </summary>
        public RGBMesResult MesBoxResult
        {
            get { return mesBoxResult; }
        }

        private void Result_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn == null)
                return;
            // The result is chosen by comparing the button's label text; for example, a button
            // whose Content was set to "重试" in the RetryCancel branch yields Retry. If a label in
            // the constructor is renamed without changing it here, that button returns None.
            if (btn.Content.ToString() == "确定")
                mesBoxResult = RGBMesResult.Ok;
            else if (btn.Content.ToString() == "是")
                mesBoxResult = RGBMesResult.Yes;
            else if (btn.Content.ToString() == "否")
                mesBoxResult = RGBMesResult.No;
            else if (btn.Content.ToString() == "取消")
                mesBoxResult = RGBMesResult.Cancel;
            else if (btn.Content.ToString() == "重试")
                mesBoxResult = RGBMesResult.Retry;
            else if (btn.Content.ToString() == "中止")
                mesBoxResult = RGBMesResult.Abort;
            else if (btn.Content.ToString() == "忽略")
                mesBoxResult = RGBMesResult.Ignore;
            else
                mesBoxResult = RGBMesResult.None;
            // Closing ends the ShowDialog call in Show, which then returns mesBoxResult.
            Close();
        }
    }
}
