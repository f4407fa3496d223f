/*
 * Shows the current term's name, notice and introduction, the latest draw, and the term plan
 * rendered as HTML in a hosted browser. The static term text is filled once at construction. The
 * HTML template is read, and a plan update requested, on first load only. Later changes arrive
 * through NotifyChangedGlobalInfo, which ignores them until the page has loaded. Plan changes that
 * arrive while the page is frozen are deferred by a flag and rendered when ApplyChangedGlobalInfo
 * runs. For display, the plan text is encoded, given line breaks and link handling, then merged
 * with the theme colour into the template.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Linq;
using System.Windows;
using ZalvaNex.Controls;
using System.Windows.Controls;
using System.Windows.Media;
using ZalvaNex.MessageInterface;
using ZalvaNex.CP.App.Core;

namespace ZalvaNex.CP.App
{
    public partial class TermPlanPage : UserControl, INotifyPropertyChanged, IPage
    {
        private const string SETTING_NODE_NAME = "TermPlanPage";

        public TermPlanPage()
        {
            InitializeComponent();

            // Each element is optional; a missing one leaves the matching control's text
            // unchanged.
            XElement termInfo = CoreClient.Current.TermInfo;
            if (termInfo != null)
            {
                XElement termName = termInfo.Element("TermName");
                if (termName != null)
                {
                    TextBlock_TermName.Text = termName.Value;
                }
                XElement termNotice = termInfo.Element("TermNotice");
                if (termNotice != null)
                {
                    TextEditor_TermNotice.Text = termNotice.Value;
                }
                XElement termIntroduce = termInfo.Element("TermIntroduce");
                if (termIntroduce != null)
                {
                    TextEditor_TermIntroduce.Text = termIntroduce.Value;
                }
            }
            ShowLatestLotteryNumber();

            Loaded += new RoutedEventHandler(Page_Loaded);
            Unloaded += new RoutedEventHandler(Page_Unloaded);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set when a plan change was skipped because the page was frozen; cleared once the plan is
        /// rendered.
        /// </summary>
        private bool _needShowPlanData;
        private bool _isLoaded;
        private string _planDataTemplate;

        private void ShowLatestLotteryNumber()
        {
            var dataSource = CoreClient.Current.DataManager.DataSource;
            if (dataSource.Count == 0)
            {
                TextBox_LotteryNumber.Text = "";
                TextBox_LotteryNumber2.Text = "";
                return;
            }
            // The last entry is taken as the newest draw; the time is shown in 24-hour form.
            var latest = dataSource[dataSource.Count - 1];
            TextBox_LotteryNumber.Text = "第 " + latest.Term.ToString() + " 期开奖号码：" + latest.DataString;
            TextBox_LotteryNumber2.Text = "开奖时间：" + latest.TermDate.ToString("yyyy-MM-dd HH:mm:ss");
        }

        private void OnPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded fires again each time the page re-enters the visual tree, so this guard
            // limits the template read and the plan update to the first time.
            if (_isLoaded)
            {
                return;
            }
            _isLoaded = true;

            Grid_PlanData.Visibility = Visibility.Visible;
            // The path is relative to the application base directory.
            using (StreamReader reader = new StreamReader(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "Common\\Resources\\HtmlTemplate\\CloudPlanData.html"))
            {
                _planDataTemplate = reader.ReadToEnd();
            }
            // The template must be loaded before any plan is rendered, since ShowPlanData formats
            // with it.
            UpdatePlanData();
        }

        private void OnDataManager_DataSourceChanged()
        {
            ShowLatestLotteryNumber();
        }

        private void OnTermPlanManager_TermPlanChanged()
        {
            // While the page is frozen, rendering is put off, and the flag tells
            // ApplyChangedGlobalInfo to catch up later.
            if (IsFrozen)
            {
                _needShowPlanData = true;
                return;
            }
            ShowPlanData();
        }

        private void ShowPlanData()
        {
            try
            {
                string planData = CoreClient.Current.TermPlanManager.PlanData;
                // Encoding happens first so the plan text cannot inject markup. The &nbsp; and
                // <br/> inserted afterwards are not escaped. "\r\n" must be replaced before the
                // lone "\r" and "\n", otherwise one line break becomes two. Three spaces become
                // "&nbsp;&nbsp; ".
                planData = System.Net.WebUtility.HtmlEncode(planData);
                planData = planData.Replace("  ", "&nbsp;&nbsp;");
                planData = planData.Replace("\r\n", "<br/>");
                planData = planData.Replace("\r", "<br/>");
                planData = planData.Replace("\n", "<br/>");
                // Runs on the already-encoded text, using the transfer URL from the app config and
                // a key made of the app name, an underscore and the lottery ID. A missing
                // TransferUrl element throws, and the catch reports it.
                planData = StringFormat.ReplaceLinkForHtml(planData,
                    "_blank",
                    CoreApp.Current.AppConfig.Element("TransferUrl").Value,
                    CoreApp.Current.AppInnerName + "_" + CoreApp.Current.CurrentLotteryInfo.ID,
                    "k",
                    "u");

                string colorStyle = "";
                // Builds lowercase hex from the main theme brush; e.g. R 30, G 144, B 255 gives
                // "color:#1e90ff;". Without a solid brush, the style stays empty.
                SolidColorBrush mainBrush = Application.Current.Resources[RGBGlobalResource.MainBrushKey] as SolidColorBrush;
                if (mainBrush != null)
                {
                    colorStyle = "color:#" + mainBrush.Color.R.ToString("x2") +
                        mainBrush.Color.G.ToString("x2") +
                        mainBrush.Color.B.ToString("x2") + ";";
                }
                // {0} takes the plan and {1} the colour style. Any other brace in the template
                // must be doubled, or Format throws.
                string html = string.Format(_planDataTemplate, planData, colorStyle);
                // Stops any page still loading before the new document replaces it.
                WebBrowser_PlanData.Stop();
                WebBrowser_PlanData.DocumentText = html;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        private void UpdatePlanData()
        {
            // The browser host stays hidden while the busy indicator is shown.
            WindowsFormsHost_PlanData.Visibility = Visibility.Collapsed;
            CoreApp.Current.RaiseBeginBusy(this, 0, "请稍候...", null);
            // The callback only restores visibility and ends the busy state; it does not read the
            // result.
            CoreClient.Current.UpdateTermPlan(new Action<ObjectResult>(UpdatePlanData_CallBack));
        }

        private void UpdatePlanData_CallBack(ObjectResult ret)
        {
            WindowsFormsHost_PlanData.Visibility = Visibility.Visible;
            CoreApp.Current.RaiseEndBusy(this, 0, null, null);
            WebBrowser_PlanData.Visible = true;
            CoreApp.Current.RaiseEndBusy(this, 0, null, null);
        }

        public void ApplyChangedGlobalInfo()
        {
            // Renders once and clears the flag, so repeated calls do nothing until another change
            // is deferred.
            if (_needShowPlanData)
            {
                ShowPlanData();
                _needShowPlanData = false;
            }
        }

        public bool IsFrozen { get; set; }

        public void Release()
        {
            // Guarded because the client may already be gone when the page is released.
            if (CoreClient.Current != null)
            {
                CoreClient.Current.TermPlanManager.ResetTermPlan();
            }
        }

        public void NotifyChangedGlobalInfo(GlobalInfoType changeType, params object[] p)
        {
            // Changes that arrive before the first load are dropped, so ShowPlanData never runs
            // before the template has been read.
            if (!_isLoaded)
            {
                return;
            }
            switch (changeType)
            {
                case GlobalInfoType.DataSourceChange:
                    OnDataManager_DataSourceChanged();
                    break;
                case GlobalInfoType.TermPlanChange:
                    OnTermPlanManager_TermPlanChanged();
                    break;
                default:
                    break;
            }
        }
    }
}
