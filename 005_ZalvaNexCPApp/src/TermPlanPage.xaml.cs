/*
 * A WPF page that shows the current term's name, notice and introduction, the latest draw, and
 * plan text rendered as HTML in a hosted WinForms browser. The constructor fills the term fields
 * from the client's TermInfo XML and shows the newest draw. The first Loaded event reads the HTML
 * template and starts a plan update on the client. After that, global-info notifications refresh
 * either the draw line or the plan view. While the page is frozen, a plan change is only flagged,
 * and ApplyChangedGlobalInfo renders it later.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml.Linq;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// TermPlanPage.xaml 的交互逻辑
    /// </summary>
    public partial class TermPlanPage : UserControl, INotifyPropertyChanged, IPage
    {
        private const string SETTING_NODE_NAME = "TermPlanPage";

        /// <summary>
        /// Set when a plan change arrives while IsFrozen is true. ApplyChangedGlobalInfo reads it
        /// and then clears it.
        /// </summary>
        private bool _needShowPlanData = false;
        /// <summary>
        /// Keeps Page_Loaded's work to one run, since Loaded can fire again when the control is
        /// re-attached. It also blocks notifications until the template has been read.
        /// </summary>
        private bool _isLoaded = false;
        private string _planDataTemplate;

        public event PropertyChangedEventHandler PropertyChanged;

        #region 构造函数

        public TermPlanPage()
        {
            InitializeComponent();

            // Each child element is optional. A missing one leaves that control with its XAML
            // default text.
            XElement ele = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.TermInfo;
            if (ele != null)
            {
                XElement eleName = ele.Element("TermName");
                if (eleName != null)
                {
                    TextBlock_TermName.Text = eleName.Value;
                }
                XElement eleNotice = ele.Element("TermNotice");
                if (eleNotice != null)
                {
                    TextEditor_TermNotice.Text = eleNotice.Value;
                }
                XElement eleIntroduce = ele.Element("TermIntroduce");
                if (eleIntroduce != null)
                {
                    TextEditor_TermIntroduce.Text = eleIntroduce.Value;
                }
            }

            // Runs before the page is loaded so the draw is visible at once. Page_Loaded runs it
            // again.
            this.ShowLatestLotteryNumber();

            this.Loaded += Page_Loaded;
            this.Unloaded += Page_Unloaded;
        }

        /// <summary>
        /// 显示最新开奖号码
        /// </summary>
        private void ShowLatestLotteryNumber()
        {
            List<LotteryData> list = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.DataManager.DataSource;
            // An empty source clears both boxes. This also avoids indexing at -1 below.
            if (list.Count == 0)
            {
                TextBox_LotteryNumber.Text = "";
                TextBox_LotteryNumber2.Text = "";
            }
            else
            {
                // The last entry in the source list is treated as the newest draw.
                LotteryData lotteryData = list[list.Count - 1];
                TextBox_LotteryNumber.Text = "第 " + lotteryData.Term.ToString() + " 期开奖号码：" + lotteryData.DataString;
                TextBox_LotteryNumber2.Text = "开奖时间：" + lotteryData.TermDate.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }


        #endregion

        #region 方法

        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (_isLoaded)
            {
                return;
            }
            _isLoaded = true;
            this.ShowLatestLotteryNumber();

            //以下为计划数据生成代码
            this.Grid_PlanData.Visibility = Visibility.Visible;

            using (System.IO.StreamReader sr = new System.IO.StreamReader(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + @"Resources\HtmlTemplate\CloudPlanData.html"))
            {
                // The template is fed to string.Format with {0} as the encoded plan text and {1}
                // as a CSS color declaration. Any literal braces in it, such as CSS blocks, must
                // be doubled.
                _planDataTemplate = sr.ReadToEnd();
            }

            this.UpdatePlanData();
        }

        /// <summary>
        /// 数据管理器中的数据源发生改变时触发
        /// </summary>
        void OnDataManager_DataSourceChanged()
        {
            this.ShowLatestLotteryNumber();
        }

        /// <summary>
        /// 计划管理器中的计划发生切换时触发
        /// </summary>
        void OnTermPlanManager_TermPlanChanged()
        {
            // Rendering is deferred while frozen, and only the latest plan is shown once unfrozen.
            if (this.IsFrozen)
            {
                _needShowPlanData = true;
                return;
            }
            this.ShowPlanData();
        }

        /// <summary>
        /// 显示计划数据
        /// </summary>
        private void ShowPlanData()
        {
            try
            {
                string planData = CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.TermPlanManager.PlanData;

                //将文本中的HTML特殊字符编码
                planData = System.Net.WebUtility.HtmlEncode(planData ?? "");

                //将连续的两个空格替换为两个小写空格标签
                planData = planData.Replace("  ", "&nbsp;&nbsp;");
                //将换行转为<br/>换行标签
                planData = planData.Replace("\r\n", "<br/>");
                // "\r\n" is replaced first so a Windows line break becomes one <br/>, not two. For
                // example, "a\r\nb" becomes "a<br/>b".
                planData = planData.Replace("\r", "<br/>");
                planData = planData.Replace("\n", "<br/>");
                //替换文本中的超链接为超链接标记
                string appId = CoreApp.Current.AppInnerName + "_" + CoreApp.Current.CurrentLotteryInfo.ID;
                // If AppConfig has no TransferUrl element, this throws and the catch below shows
                // the message.
                string transferUrl = CoreApp.Current.AppConfig.Element("TransferUrl").Value;
                planData = ZalvaNex.StringFormat.ReplaceLinkForHtml(planData, "_blank", transferUrl, appId, "k", "u");

                string appTitleColor = "";
                SolidColorBrush scb = Application.Current.Resources[RGBGlobalResource.MainBrushKey] as SolidColorBrush;
                if (scb != null)
                {
                    // Each channel is written as two lowercase hex digits. For example, R=255,
                    // G=128, B=0 gives "color:#ff8000;". A non-solid brush leaves the string
                    // empty.
                    appTitleColor = "color:#" + scb.Color.R.ToString("x2") + scb.Color.G.ToString("x2") + scb.Color.B.ToString("x2") + ";";
                }
                //格式化数据
                string text = string.Format(_planDataTemplate, planData, appTitleColor);
                // Stops any pending navigation before the new HTML replaces the document.
                this.WebBrowser_PlanData.Stop();
                this.WebBrowser_PlanData.DocumentText = text;
            }
            catch (Exception ex)
            {
                // Any failure in encoding, link replacement or formatting ends here, and the
                // browser keeps its previous document.
                MessageBox.Show(ex.Message);
            }
        }


        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void UpdatePlanData()
        {
            // The browser host stays hidden until UpdatePlanData_CallBack runs.
            this.WindowsFormsHost_PlanData.Visibility = Visibility.Collapsed;
            CoreApp.Current.RaiseBeginBusy(this);
            CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.UpdateTermPlan(UpdatePlanData_CallBack);
        }

        private void UpdatePlanData_CallBack(ObjectResult ret)
        {
            // The result is not inspected, so the browser is shown again whether or not the update
            // succeeded.
            WindowsFormsHost_PlanData.Visibility = Visibility.Visible;
            CoreApp.Current.RaiseEndBusy(this);
            this.WebBrowser_PlanData.Visible = true;
            CoreApp.Current.RaiseEndBusy(this);
        }

        #endregion






        #region IPage 成员


        /// <summary>
        /// Set from outside the page. OnTermPlanManager_TermPlanChanged reads it to decide whether
        /// to defer rendering.
        /// </summary>
        public bool IsFrozen { get; set; }


        public void ApplyChangedGlobalInfo()
        {
            // The flag is cleared after rendering. ShowPlanData catches its own exceptions, so the
            // reset is always reached.
            if (this._needShowPlanData)
            {
                this.ShowPlanData();
                this._needShowPlanData = false;
            }
        }

        public void Release()
        {
            // Skips the reset when there is no current client.
            if (CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient != null)
            {
                CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>.CurApp.CurClient.TermPlanManager.ResetTermPlan();
            }
        }

        #endregion

        #region INotifyGlobalInfoPage 成员

        public void NotifyChangedGlobalInfo(GlobalInfoType changeType, params object[] p)
        {
            // Notifications before the first load are dropped, so ShowPlanData never runs through
            // here with a null template.
            if (!_isLoaded)
            {
                return;
            }

            // Only data-source and plan changes matter to this page. Other change types are
            // ignored.
            switch (changeType)
            {
                case GlobalInfoType.DataSourceChange:
                    this.OnDataManager_DataSourceChanged();
                    break;
                case GlobalInfoType.TermPlanChange:
                    this.OnTermPlanManager_TermPlanChanged();
                    break;
            }
        }

        #endregion
    }
}
