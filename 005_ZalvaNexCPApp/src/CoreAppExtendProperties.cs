/*
 * Reads application settings from one XML element in the constructor and exposes them as
 * properties. Seven child elements are read unconditionally. The others are read only when present
 * and otherwise keep their defaults. DefaultPlanDateCount is never read from the XML and changes
 * only through its setter.
 */
using System;
using System.Xml.Linq;

namespace ZalvaNex.CP.App
{
    public class CoreAppExtendProperties
    {
        /// <summary>
        /// Defaults that stay in force when the config omits the matching element: 40 for
        /// DefaultPlanDateCount, 2 for FirstSearchTime and 0.7 for FirstPlanCorrection.
        /// </summary>
        int _defaultPlanDateCount = 40;
        int _firstSearchTime = 2;
        double _firstPlanCorrection = 0.7;

        public CoreAppExtendProperties(XElement config)
        {
            // These required elements are dereferenced without a null check, so a missing one
            // throws NullReferenceException. Convert.ToBoolean accepts only "True" or "False"
            // text, in any case, and throws FormatException on anything else.
            this.MaxDataCount = Convert.ToInt32(config.Element("MaxDataCount").Value);
            this.HideContactInfo = Convert.ToBoolean(config.Element("HideContactInfo").Value);
            this.PushAdvancedSoft = Convert.ToBoolean(config.Element("PushAdvancedSoft").Value);
            this.HasLargeGroupData = Convert.ToBoolean(config.Element("HasLargeGroupData").Value);
            this.AllowWebSendPlan = Convert.ToBoolean(config.Element("AllowWebSendPlan").Value);
            // When these elements are absent, AllowSetThemeColor and AllowAlarm stay false.
            if (config.Element("AllowSetThemeColor") != null)
            {
                this.AllowSetThemeColor = Convert.ToBoolean(config.Element("AllowSetThemeColor").Value);
            }
            if (config.Element("AllowAlarm") != null)
            {
                this.AllowAlarm = Convert.ToBoolean(config.Element("AllowAlarm").Value);
            }
            // Both addresses are kept as raw text, with no parsing or checking.
            this.TouzhuUrl = config.Element("TouzhuUrl").Value;
            this.TouzhuWebPage = config.Element("TouzhuWebPage").Value;
            //可选参数便于动态新增不影响更新
            var el = config.Element("HideSouShui");
            if (el != null)
            {
                this.HideSouShui = Convert.ToBoolean(el.Value);
            }
            el = config.Element("FirstSearchTime");
            if (el != null)
            {
                FirstSearchTime = Convert.ToInt32(el.Value);
            }
            el = config.Element("FirstPlanCorrection");
            if (el != null)
            {
                FirstPlanCorrection = Convert.ToDouble(el.Value);
            }
            el = config.Element("ActualLotteryNumberCount");
            if (el != null)
            {
                ActualLotteryNumberCount = Convert.ToInt32(el.Value);
            }
        }

        /// <summary>
        /// Stays null unless the config has an ActualLotteryNumberCount element, so callers can
        /// tell "not configured" apart from any number.
        /// </summary>
        public int? ActualLotteryNumberCount { get; private set; }

        /// <summary>
        /// 分析数据最大期数上限。
        /// </summary>
        public int MaxDataCount { get; private set; }

        /// <summary>
        /// 是否不显示其它软件和联系方式。
        /// </summary>
        public bool HideContactInfo { get; private set; }

        /// <summary>
        /// 是否在试用时弹出进阶版的推介网页。
        /// </summary>
        public bool PushAdvancedSoft { get; private set; }

        /// <summary>
        /// 推送彩宝引擎数据。
        /// </summary>
        public string TouzhuWebPage { get; private set; }

        /// <summary>
        /// 推送彩宝引擎数据。
        /// </summary>
        public string TouzhuUrl { get; private set; }

        /// <summary>
        /// 是否含有大奖组数据
        /// </summary>
        public bool HasLargeGroupData { get; private set; }

        /// <summary>
        /// 是否允许从网页投注。
        /// </summary>
        public bool AllowWebSendPlan { get; private set; }
        /// <summary>
        /// 是否允许设置主题色
        /// </summary>
        public bool AllowSetThemeColor { get; private set; }

        /// <summary>
        /// 是否允许启用提示音
        /// </summary>
        public bool AllowAlarm { get; private set; }

        /// <summary>
        /// 隐藏搜数工具
        /// </summary>
        public bool HideSouShui { get; set; }

        /// <summary>
        /// 默认走势图日期选项
        /// </summary>
        public int DefaultPlanDateCount
        {
            get { return _defaultPlanDateCount; }
            set { _defaultPlanDateCount = value; }
        }

        /// <summary>
        /// 首次软件运行时重复获取数据次数（避免帧还原滞后）
        /// </summary>
        public int FirstSearchTime
        {
            get { return _firstSearchTime; }
            set { _firstSearchTime = value; }
        }

        /// <summary>
        /// 首次校正自动生成计划数据
        /// </summary>
        public double FirstPlanCorrection
        {
            get { return this._firstPlanCorrection; }
            set { this._firstPlanCorrection = value; }
        }
    }
}
