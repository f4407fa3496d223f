/*
 * Describes an analysis report as a name, three display flags and a list of norms, and converts it
 * to and from XML. GetConfig writes the flags as attributes and each norm as a child element
 * holding only its name. ApplyConfig reads only the flags, so whoever loads the report must
 * resolve the norms. Clone builds a new list of new ReportNorm entries, which still point to the
 * same norm objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ZalvaNex.CP.App {
    /// <summary>
    /// 综合分析方案
    /// </summary>
    public class LotteryReport {
        public LotteryReport() {
            // Starting with an empty list lets GetConfig and Clone run without a null check.
            this.Norms = new List<ReportNorm>();
        }

        public string Name { get; set; }
        public List<ReportNorm> Norms { get; set; }
        public bool ShowSourceData { get; set; }
        public bool ShowSourceDataFenBu { get; set; }
        public bool ShowAllData { get; set; }

        public XElement GetConfig() {
            return new XElement("Report", new XAttribute("Name", this.Name),
                new XAttribute("ShowSourceData", this.ShowSourceData),
                new XAttribute("ShowSourceDataFenBu", this.ShowSourceDataFenBu),
                new XAttribute("ShowAllData", this.ShowAllData),
                this.Norms.Select(x => new XElement("Norm", new XAttribute("Name", x.Norm.Name))));
        }

        /// <summary>
        /// 应用显示设置，没有的属性保持原值
        /// </summary>
        public void ApplyConfig(XElement config) {
            this.ShowSourceData = GetBool(config, "ShowSourceData", this.ShowSourceData);
            this.ShowSourceDataFenBu = GetBool(config, "ShowSourceDataFenBu", this.ShowSourceDataFenBu);
            this.ShowAllData = GetBool(config, "ShowAllData", this.ShowAllData);
        }

        public LotteryReport Clone() {
            return new LotteryReport() {
                Name = this.Name,
                Norms = this.Norms.Select(x => new ReportNorm() { Norm = x.Norm }).ToList(),
                ShowSourceData = this.ShowSourceData,
                ShowSourceDataFenBu = this.ShowSourceDataFenBu,
                ShowAllData = this.ShowAllData
            };
        }

        public override string ToString() {
            return this.Name;
        }

        private static bool GetBool(XElement config, string name, bool defaultValue) {
            XAttribute xa = config.Attribute(name);
            // A present value that is not "true" or "false", in any letter case, throws
            // FormatException.
            return xa == null ? defaultValue : Convert.ToBoolean(xa.Value);
        }
    }

    /// <summary>
    /// 分析方案中的指标
    /// </summary>
    public class ReportNorm {
        public LotteryDataNorm Norm { get; set; }

        /// <summary>
        /// 1：按取值分布（走势）显示，取值不超过30个的指标使用；0：显示数值
        /// </summary>
        public int ShowType {
            // The test uses the difference of the bounds: a 0..9 norm (difference 9) shows as a
            // distribution, while a 0..40 norm (difference 40) shows values.
            get { return this.Norm.MaxValue - this.Norm.MinValue < 30 ? 1 : 0; }
        }
    }
}
