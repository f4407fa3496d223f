/*
 * Holds the plan group-send template settings for the current client as cached properties over
 * CoreApp.Current.CurrentClient.UserLotterySettings, all under one node. Each getter reads its
 * attribute once, with a default, and keeps it in a nullable or null-initialised field. Each
 * setter ignores a value equal to the cache; otherwise it updates the cache and writes the value
 * back as text. The web safe code generates and stores itself when empty. The plan-to-nickname
 * text is parsed into a dictionary kept beside it, and new text is accepted only if it parses.
 */
using System;

namespace ZalvaNex.CP.App
{
    public class PlanQunFaFormat
    {
        /// <summary>
        /// Passed as the node on every attribute read and write in this class, so changing it
        /// changes where every property below loads and saves.
        /// </summary>
        private const string SETTING_NODE_NAME = "PlanQunFaFormat";

        #region 出票投注群发方案设置 ...

        #region QQ自动群发方案 ...

        /// <summary>
        /// Null means not loaded yet; the first read fills it from settings with false as the
        /// default, and later reads use the cache without touching settings again.
        /// </summary>
        private bool? _autoQQSend = null;

        /// <summary>
        /// 出票投注群发方案到QQ
        /// </summary>
        public bool AutoQQSend
        {
            get
            {
                if (!_autoQQSend.HasValue)
                {
                    _autoQQSend = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<bool>("AutoQQSend", false, SETTING_NODE_NAME);
                }
                return _autoQQSend.Value;
            }
            set
            {
                // A lifted comparison: while the field is still null, null == value is false for
                // either bool, so assigning before any read always writes to settings, even if it
                // matches what is saved.
                if (_autoQQSend == value)
                {
                    return;
                }
                _autoQQSend = value;
                // The bool is written as its ToString text, "True" or "False"; the cache is set
                // first, so a read right after returns value without going back to settings.
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("AutoQQSend", value.ToString(), SETTING_NODE_NAME);
            }
        }

        /// <summary>
        /// The number is only stored and returned here, with 0 passed as the default; nothing in
        /// this class interprets or range-checks it.
        /// </summary>
        private int? _planPublishType = null;

        public int PlanPublishType
        {
            get
            {
                if (!_planPublishType.HasValue)
                {
                    _planPublishType = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<int>("PlanPublishType", 0, SETTING_NODE_NAME);
                }
                return _planPublishType.Value;
            }
            set
            {
                if (_planPublishType == value)
                {
                    return;
                }
                _planPublishType = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("PlanPublishType", value.ToString(), SETTING_NODE_NAME);
            }
        }

        /// <summary>
        /// String settings use null as the not-loaded marker, so a loaded empty string is cached
        /// and kept, but a null coming back from settings leaves the field null and causes a fresh
        /// read on every access.
        /// </summary>
        private string _planNick = null;

        /// <summary>
        /// 批量群发方案模板里的方案显示昵称
        /// </summary>
        public string PlanNick
        {
            get
            {
                if (_planNick == null)
                {
                    // The default is CoreApp.Current.AppBrand as it is at the first read; once
                    // cached, later changes to the brand do not reach this property.
                    _planNick = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<string>("PlanNick", CoreApp.Current.AppBrand, SETTING_NODE_NAME);
                }
                return _planNick;
            }
            set
            {
                // Assigning null while the cache is null returns here and writes nothing;
                // assigning null over a cached value clears the cache, so the next read goes back
                // to settings.
                if (_planNick == value)
                {
                    return;
                }
                _planNick = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("PlanNick", value, SETTING_NODE_NAME);
            }
        }

        /// <summary>
        /// Cached top title for the template, loaded like PlanNick but with a different default.
        /// </summary>
        private string _topTitle = null;

        /// <summary>
        /// 批量群发方案模板里的顶部标题
        /// </summary>
        public string TopTitle
        {
            get
            {
                if (_topTitle == null)
                {
                    // The default is the name of the lottery current at the first read; if that is
                    // lottery A, the title stays A's name in this instance even after switching to
                    // B, because the cache is not refreshed.
                    _topTitle = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<string>("TopTitle", CoreApp.Current.CurrentLotteryInfo.Name, SETTING_NODE_NAME);
                }
                return _topTitle;
            }
            set
            {
                if (_topTitle == value)
                {
                    return;
                }
                _topTitle = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("TopTitle", value, SETTING_NODE_NAME);
            }
        }

        /// <summary>
        /// Footer text; the setter stores any string verbatim, so an empty string replaces the
        /// default reminder rather than restoring it.
        /// </summary>
        private string _bottomTip = null;

        /// <summary>
        /// 批量群发方案模板里的底部提醒
        /// </summary>
        public string BottomTip
        {
            get
            {
                if (_bottomTip == null)
                {
                    _bottomTip = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<string>("BottomTip", "善意提醒：小心参考，理性投资", SETTING_NODE_NAME);
                }
                return _bottomTip;
            }
            set
            {
                if (_bottomTip == value)
                {
                    return;
                }
                _bottomTip = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("BottomTip", value, SETTING_NODE_NAME);
            }
        }

        private int? _dataCount = null;

        /// <summary>
        /// 批量方案群发默认统计期数
        /// </summary>
        public int DataCount
        {
            get
            {
                if (!_dataCount.HasValue)
                {
                    // 5 draws is the default; the setter does no range check, so 0 or a negative
                    // count is cached and saved as given.
                    _dataCount = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<int>("DataCount", 5, SETTING_NODE_NAME);
                }
                return _dataCount.Value;
            }
            set
            {
                if (_dataCount == value)
                {
                    return;
                }
                _dataCount = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("DataCount", value.ToString(), SETTING_NODE_NAME);
            }
        }

        /// <summary>
        /// Flag for the header step, independent of TakeNewLotteryData below; each is cached and
        /// saved on its own.
        /// </summary>
        private bool? _takeNewLotteryDataForHead = null;

        /// <summary>
        /// 批量方案群发前是否取最新开奖数据
        /// </summary>
        public bool TakeNewLotteryDataForHead
        {
            get
            {
                if (!_takeNewLotteryDataForHead.HasValue)
                {
                    _takeNewLotteryDataForHead = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<bool>("TakeNewLotteryDataForHead", false, SETTING_NODE_NAME);
                }
                return _takeNewLotteryDataForHead.Value;
            }
            set
            {
                if (_takeNewLotteryDataForHead == value)
                {
                    return;
                }
                _takeNewLotteryDataForHead = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("TakeNewLotteryDataForHead", value.ToString(), SETTING_NODE_NAME);
            }
        }

        private bool? _takeNewLotteryData = null;

        /// <summary>
        /// 批量方案群发统计计算前自动提取最新开奖数据
        /// </summary>
        public bool TakeNewLotteryData
        {
            get
            {
                if (!_takeNewLotteryData.HasValue)
                {
                    // Defaults differ between the two fetch flags: this one starts true while
                    // TakeNewLotteryDataForHead starts false, so a user with nothing saved gets
                    // different answers from them.
                    _takeNewLotteryData = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<bool>("TakeNewLotteryData", true, SETTING_NODE_NAME);
                }
                return _takeNewLotteryData.Value;
            }
            set
            {
                if (_takeNewLotteryData == value)
                {
                    return;
                }
                _takeNewLotteryData = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("TakeNewLotteryData", value.ToString(), SETTING_NODE_NAME);
            }
        }

        /// <summary>
        /// Shown with its own cache like every other flag here; toggling it writes straight to
        /// settings.
        /// </summary>
        private bool? _showRightIndex = null;

        /// <summary>
        /// 在右侧显示中的昵称
        /// </summary>
        public bool ShowRightIndex
        {
            get
            {
                if (!_showRightIndex.HasValue)
                {
                    _showRightIndex = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<bool>("ShowRightIndex", false, SETTING_NODE_NAME);
                }
                return _showRightIndex.Value;
            }
            set
            {
                if (_showRightIndex == value)
                {
                    return;
                }
                _showRightIndex = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("ShowRightIndex", value.ToString(), SETTING_NODE_NAME);
            }
        }

        /// <summary>
        /// Defaults to false, so the cycle data block is off until the user saves true.
        /// </summary>
        private bool? _showClycleData = null;

        /// <summary>
        /// 批量群发方案模板末尾显示周期数据
        /// </summary>
        public bool ShowClycleData
        {
            get
            {
                if (!_showClycleData.HasValue)
                {
                    _showClycleData = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<bool>("ShowClycleData", false, SETTING_NODE_NAME);
                }
                return _showClycleData.Value;
            }
            set
            {
                if (_showClycleData == value)
                {
                    return;
                }
                _showClycleData = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("ShowClycleData", value.ToString(), SETTING_NODE_NAME);
            }
        }

        private bool? _removeError = null;

        /// <summary>
        /// 首尾行挂行自动删除
        /// </summary>
        public bool RemoveError
        {
            get
            {
                if (!_removeError.HasValue)
                {
                    // RemoveError defaults to true and RemoveAllError to false; they are separate
                    // settings, and nothing in this class keeps them consistent with each other.
                    _removeError = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<bool>("RemoveError", true, SETTING_NODE_NAME);
                }
                return _removeError.Value;
            }
            set
            {
                if (_removeError == value)
                {
                    return;
                }
                _removeError = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("RemoveError", value.ToString(), SETTING_NODE_NAME);
            }
        }

        private bool? _removeAllError = null;

        /// <summary>
        /// 批量群发方案模板删除挂行
        /// </summary>
        public bool RemoveAllError
        {
            get
            {
                if (!_removeAllError.HasValue)
                {
                    // Loaded and saved independently of RemoveError, with false as its default.
                    _removeAllError = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<bool>("RemoveAllError", false, SETTING_NODE_NAME);
                }
                return _removeAllError.Value;
            }
            set
            {
                if (_removeAllError == value)
                {
                    return;
                }
                _removeAllError = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("RemoveAllError", value.ToString(), SETTING_NODE_NAME);
            }
        }

        private string _rightNick = null;

        /// <summary>
        /// 展示周期中的中奖昵称
        /// </summary>
        public string RightNick
        {
            get
            {
                if (_rightNick == null)
                {
                    // The labels "中", "挂" and "等开" are only defaults; the setters store any text
                    // verbatim, including an empty string.
                    _rightNick = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<string>("RightNick", "中", SETTING_NODE_NAME);
                }
                return _rightNick;
            }
            set
            {
                if (_rightNick == value)
                {
                    return;
                }
                _rightNick = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("RightNick", value, SETTING_NODE_NAME);
            }
        }

        private string _errorNick = null;

        /// <summary>
        /// 展示周期中的未中奖昵称
        /// </summary>
        public string ErrorNick
        {
            get
            {
                if (_errorNick == null)
                {
                    _errorNick = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<string>("ErrorNick", "挂", SETTING_NODE_NAME);
                }
                return _errorNick;
            }
            set
            {
                if (_errorNick == value)
                {
                    return;
                }
                _errorNick = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("ErrorNick", value, SETTING_NODE_NAME);
            }
        }

        private string _waitNick = null;

        /// <summary>
        /// 展示周期中的还未开奖的昵称
        /// </summary>
        public string WaitNick
        {
            get
            {
                if (_waitNick == null)
                {
                    _waitNick = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<string>("WaitNick", "等开", SETTING_NODE_NAME);
                }
                return _waitNick;
            }
            set
            {
                if (_waitNick == value)
                {
                    return;
                }
                _waitNick = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("WaitNick", value, SETTING_NODE_NAME);
            }
        }

        private string _splitString1 = null;

        /// <summary>
        /// 方案中任意多个选项的选号的分割符1
        /// </summary>
        public string SplitString1
        {
            get
            {
                if (_splitString1 == null)
                {
                    // The defaults "=" and "-" differ, but the setters do not stop both separators
                    // being set to the same text.
                    _splitString1 = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<string>("SplitString1", "=", SETTING_NODE_NAME);
                }
                return _splitString1;
            }
            set
            {
                if (_splitString1 == value)
                {
                    return;
                }
                _splitString1 = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("SplitString1", value, SETTING_NODE_NAME);
            }
        }

        private string _splitString2 = null;

        /// <summary>
        /// 方案中任意多个选项的选号的分割符2
        /// </summary>
        public string SplitString2
        {
            get
            {
                if (_splitString2 == null)
                {
                    _splitString2 = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<string>("SplitString2", "-", SETTING_NODE_NAME);
                }
                return _splitString2;
            }
            set
            {
                if (_splitString2 == value)
                {
                    return;
                }
                _splitString2 = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("SplitString2", value, SETTING_NODE_NAME);
            }
        }

        private int? _sendDelay = null;

        /// <summary>
        /// 方案群发间隔，单位：毫秒
        /// </summary>
        public int SendDelay
        {
            get
            {
                if (!_sendDelay.HasValue)
                {
                    // SendDelay defaults to 100 in milliseconds while SendFirstDelay defaults to 1
                    // in seconds; treating one unit as the other scales the wait by a factor of
                    // 1000.
                    _sendDelay = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<int>("SendDelay", 100, SETTING_NODE_NAME);
                }
                return _sendDelay.Value;
            }
            set
            {
                if (_sendDelay == value)
                {
                    return;
                }
                _sendDelay = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("SendDelay", value.ToString(), SETTING_NODE_NAME);
            }
        }

        private int? _sendFirstDelay = null;

        /// <summary>
        /// 方案第一次群发前等初始化的时间，单位：秒
        /// </summary>
        public int SendFirstDelay
        {
            get
            {
                if (!_sendFirstDelay.HasValue)
                {
                    // The default of 1 is used only when nothing is saved; the setter accepts 0 or
                    // negative values without checks.
                    _sendFirstDelay = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<int>("SendFirstDelay", 1, SETTING_NODE_NAME);
                }
                return _sendFirstDelay.Value;
            }
            set
            {
                if (_sendFirstDelay == value)
                {
                    return;
                }
                _sendFirstDelay = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("SendFirstDelay", value.ToString(), SETTING_NODE_NAME);
            }
        }

        /// <summary>
        /// Switches sending text as a picture; the picture width, font size and font color below
        /// are separate settings with their own caches.
        /// </summary>
        private bool? _pictureSend = null;

        /// <summary>
        /// 以图片的方式发送文本
        /// </summary>
        public bool PictureSend
        {
            get
            {
                if (!_pictureSend.HasValue)
                {
                    _pictureSend = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<bool>("PictureSend", false, SETTING_NODE_NAME);
                }
                return _pictureSend.Value;
            }
            set
            {
                if (_pictureSend == value)
                {
                    return;
                }
                _pictureSend = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("PictureSend", value.ToString(), SETTING_NODE_NAME);
            }
        }

        private int? _pictureWidth = null;

        /// <summary>
        /// 图片宽度
        /// </summary>
        public int PictureWidth
        {
            get
            {
                if (!_pictureWidth.HasValue)
                {
                    // The default width is 350; like the other numbers here it is cached and saved
                    // without validation.
                    _pictureWidth = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<int>("PictureWidth", 350, SETTING_NODE_NAME);
                }
                return _pictureWidth.Value;
            }
            set
            {
                if (_pictureWidth == value)
                {
                    return;
                }
                _pictureWidth = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("PictureWidth", value.ToString(), SETTING_NODE_NAME);
            }
        }

        private int? _fontSize = null;

        /// <summary>
        /// 图片字体的大小
        /// </summary>
        public int FontSize
        {
            get
            {
                if (!_fontSize.HasValue)
                {
                    // The font size defaults to 9 for pictures, separate from WebFontSize, which
                    // defaults to 16.
                    _fontSize = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<int>("FontSize", 9, SETTING_NODE_NAME);
                }
                return _fontSize.Value;
            }
            set
            {
                if (_fontSize == value)
                {
                    return;
                }
                _fontSize = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("FontSize", value.ToString(), SETTING_NODE_NAME);
            }
        }

        private string _fontColor = null;

        /// <summary>
        /// 图片字体的颜色
        /// </summary>
        public string FontColor
        {
            get
            {
                if (_fontColor == null)
                {
                    // The color is kept as comma-separated text and is neither parsed nor
                    // validated in this class; a malformed value is stored as given.
                    _fontColor = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<string>("FontColor", "255,0,0", SETTING_NODE_NAME);
                }
                return _fontColor;
            }
            set
            {
                if (_fontColor == value)
                {
                    return;
                }
                _fontColor = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("FontColor", value, SETTING_NODE_NAME);
            }
        }

        /// <summary>
        /// The default for this flag is chosen at first read from the client's service state,
        /// unlike the fixed defaults elsewhere.
        /// </summary>
        private bool? _autoWebSend = null;

        /// <summary>
        /// 开启或关闭方案群发Web方式的链接
        /// </summary>
        public bool AutoWebSend
        {
            get
            {
                if (!_autoWebSend.HasValue)
                {
                    bool defaultValue = false;
                    // With ServiceState 3 the default is false and with 5 it is true. The check
                    // matters only when nothing is saved, and because the result is cached, a
                    // later change of ServiceState does not alter this property.
                    if (CoreApp.Current.CurrentClient.ServiceState >= 4)
                    {
                        defaultValue = true;
                    }
                    _autoWebSend = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<bool>("AutoWebSend", defaultValue, SETTING_NODE_NAME);
                }
                return _autoWebSend.Value;
            }
            set
            {
                if (_autoWebSend == value)
                {
                    return;
                }
                _autoWebSend = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("AutoWebSend", value.ToString(), SETTING_NODE_NAME);
            }
        }

        private string _webSafeCode = null;

        /// <summary>
        /// Web群发时的安全码
        /// </summary>
        public string WebSafeCode
        {
            get
            {
                if (_webSafeCode == null)
                {
                    // Loaded with an empty default, so a missing attribute and a saved empty value
                    // both reach the check below.
                    _webSafeCode = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<string>("WebSafeCode", "", SETTING_NODE_NAME);
                }
                // An empty code is replaced by GetRandomCode(6) and written straight back, so this
                // getter itself changes settings. Later reads, including those from fresh
                // instances, return the saved code.
                if (_webSafeCode == "")
                {
                    _webSafeCode = ZalvaNex.Security.Cryptography.GetRandomCode(6);
                    CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("WebSafeCode", _webSafeCode, SETTING_NODE_NAME);
                }
                return _webSafeCode;
            }
            set
            {
                // Assigning "" saves an empty code, but the next read replaces it with a newly
                // generated one, so this resets the code to a fresh random value.
                if (_webSafeCode == value)
                {
                    return;
                }
                _webSafeCode = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("WebSafeCode", _webSafeCode, SETTING_NODE_NAME);
            }
        }

        /// <summary>
        /// Defaults to true, so the web link is attached until the user saves false.
        /// </summary>
        private bool? _attachWebUrl = null;

        /// <summary>
        /// 内容末尾添加Web链接地址
        /// </summary>
        public bool AttachWebUrl
        {
            get
            {
                if (!_attachWebUrl.HasValue)
                {
                    _attachWebUrl = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<bool>("AttachWebUrl", true, SETTING_NODE_NAME);
                }
                return _attachWebUrl.Value;
            }
            set
            {
                if (_attachWebUrl == value)
                {
                    return;
                }
                _attachWebUrl = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("AttachWebUrl", value.ToString(), SETTING_NODE_NAME);
            }
        }

        private int? _webFontSize = null;

        /// <summary>
        /// Web方式逐行发送文字的字体大小
        /// </summary>
        public int WebFontSize
        {
            get
            {
                if (!_webFontSize.HasValue)
                {
                    // The web font size default is 16, chosen independently of FontSize used for
                    // pictures.
                    _webFontSize = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<int>("WebFontSize", 16, SETTING_NODE_NAME);
                }
                return _webFontSize.Value;
            }
            set
            {
                if (_webFontSize == value)
                {
                    return;
                }
                _webFontSize = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("WebFontSize", value.ToString(), SETTING_NODE_NAME);
            }
        }

        private string _webFontColor = null;

        /// <summary>
        /// Web方式逐行发送文字的字体的颜色
        /// </summary>
        public string WebFontColor
        {
            get
            {
                if (_webFontColor == null)
                {
                    // Text color for web sending, kept as comma-separated text like FontColor but
                    // with its own default.
                    _webFontColor = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<string>("WebFontColor", "2,110,175", SETTING_NODE_NAME);
                }
                return _webFontColor;
            }
            set
            {
                if (_webFontColor == value)
                {
                    return;
                }
                _webFontColor = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("WebFontColor", value, SETTING_NODE_NAME);
            }
        }

        /// <summary>
        /// Defaults to false; ExportPlanPath and MarkTime are stored regardless of this flag.
        /// </summary>
        private bool? _autoExportPlan = null;

        /// <summary>
        /// 自动导出待群发的方案
        /// </summary>
        public bool AutoExportPlan
        {
            get
            {
                if (!_autoExportPlan.HasValue)
                {
                    _autoExportPlan = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<bool>("AutoExportPlan", false, SETTING_NODE_NAME);
                }
                return _autoExportPlan.Value;
            }
            set
            {
                if (_autoExportPlan == value)
                {
                    return;
                }
                _autoExportPlan = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("AutoExportPlan", value.ToString(), SETTING_NODE_NAME);
            }
        }

        private bool? _markTime = null;

        /// <summary>
        /// 导出文本方案加上时间标记
        /// </summary>
        public bool MarkTime
        {
            get
            {
                if (!_markTime.HasValue)
                {
                    // Defaults to true, so exported text is marked with time unless the user saves
                    // false.
                    _markTime = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<bool>("MarkTime", true, SETTING_NODE_NAME);
                }
                return _markTime.Value;
            }
            set
            {
                if (_markTime == value)
                {
                    return;
                }
                _markTime = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("MarkTime", value.ToString(), SETTING_NODE_NAME);
            }
        }

        private string _exportPlanPath = null;

        /// <summary>
        /// 方案文本导出路径
        /// </summary>
        public string ExportPlanPath
        {
            get
            {
                if (_exportPlanPath == null)
                {
                    // An empty path is the default and is returned as is; nothing here checks that
                    // the folder exists.
                    _exportPlanPath = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<string>("ExportPlanPath", "", SETTING_NODE_NAME);
                }
                return _exportPlanPath;
            }
            set
            {
                if (_exportPlanPath == value)
                {
                    return;
                }
                _exportPlanPath = value;
                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("ExportPlanPath", value, SETTING_NODE_NAME);
            }
        }

        /// <summary>
        /// Raw mapping text of semicolon-separated "key,value" pairs; it is kept in step with
        /// _planMapNames by the setter and by GetPlanMapNames.
        /// </summary>
        private string _planMapNamesData = null;

        /// <summary>
        /// 方案对应的昵称数据集合
        /// </summary>
        public string PlanMapNamesData
        {
            get
            {
                if (_planMapNamesData == null)
                {
                    _planMapNamesData = CoreApp.Current.CurrentClient.UserLotterySettings.GetAttributeValue<string>("PlanMapNamesData", "", SETTING_NODE_NAME);
                }
                return _planMapNamesData;
            }
            set
            {
                if (_planMapNamesData == value)
                {
                    return;
                }
                // Parsed before anything is stored. For text that fails, such as "A,x;B" where B
                // has no comma, the parser returns null. The setter then leaves the cache and
                // settings untouched and silently drops the assignment.
                var newValue = ResetPlanMapNames(value);
                if (newValue == null)
                {
                    return;
                }
                // The string and the dictionary are replaced together, so GetPlanMapNames returns
                // the new mapping without parsing again.
                _planMapNamesData = value;
                _planMapNames = newValue;

                CoreApp.Current.CurrentClient.UserLotterySettings.SetAttributeValue("PlanMapNamesData", value, SETTING_NODE_NAME);
            }
        }

        /// <summary>
        /// Splits on ';', dropping empty entries, then splits each entry on ','. The first part
        /// becomes the key and the second the value; further parts are ignored. So "A,x;;B,y,z"
        /// gives {A: x, B: y}. Null or whitespace-only text gives an empty dictionary, and
        /// surrounding spaces are kept in keys and values.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> ResetPlanMapNames(string data)
        {

            System.Collections.Generic.Dictionary<string, string> result = new System.Collections.Generic.Dictionary<string, string>();
            try
            {
                if (!string.IsNullOrWhiteSpace(data))
                {
                    string[] arry = data.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var item in arry)
                    {
                        string[] kk = item.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        // An entry with one part, such as ",x", which leaves only "x" after
                        // empties are removed, throws on kk[1]. So does a duplicate key, as in
                        // "A,x;A,y". Either failure ends in the catch below.
                        result.Add(kk[0], kk[1]);
                    }
                }
            }
            catch
            {
                // Any failure discards the partly built dictionary; the callers treat null as text
                // that cannot be used.
                return null;
            }
            return result;
        }

        /// <summary>
        /// Parsed form of PlanMapNamesData; null until first requested or until a valid value is
        /// assigned.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> _planMapNames = null;

        /// <summary>
        /// Parses the stored text on first call and then hands back the same dictionary object each
        /// time, so a caller that edits it changes the cached mapping without changing the saved
        /// text.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, string> GetPlanMapNames()
        {
            if (_planMapNames == null)
            {
                var newValue = ResetPlanMapNames(PlanMapNamesData);
                if (newValue == null)
                {
                    // Reached only when saved text is non-empty and fails to parse. Assigning ""
                    // goes through the setter, where "" parses to an empty dictionary that is
                    // cached and saved. So this returns that empty mapping, not null.
                    PlanMapNamesData = "";
                    return _planMapNames;
                }
                _planMapNames = newValue;
            }

            return _planMapNames;
        }

        #endregion

        #endregion

    }

}
