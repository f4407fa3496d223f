/*
 * Parses a system norm configuration from an XML string and a per-user extension file, and builds
 * norms, play types, plans and the group order from both. User norms, custom plans and reports are
 * edited inside the in-memory extension element and written back to the same path after each
 * change. The matching collection-changed event is raised after each write. Norm expressions are
 * expanded by replacing every norm name the regular expression finds with that norm's definition,
 * recursively, until only basic position variables remain. Code checks and play-type checks rely
 * on that expansion. Plans are rebuilt from both configurations after every plan save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using ZalvaNex.DataEngine;

namespace ZalvaNex.CP.App {
    /// <summary>
    /// 指标、计划、玩法和分析方案的管理器。系统部分来自指标配置（NormConfig），用户自定义的指标、计划和分析方案存于用户的扩展配置文件。
    /// </summary>
    public abstract class CoreNormManager {
        /// <summary>
        /// 表达式中的名称（指标或变量），不含函数名和下标
        /// </summary>
        private static readonly Regex NameRegex = new Regex(@"(?>[^\s(),\[\]]+)(?!\s*\()");

        /// <summary>
        /// The extension configuration is read from this path and saved back to it.
        /// </summary>
        private string _extendPath;
        /// <summary>
        /// The in-memory user configuration, edited in place by the save and delete methods. It
        /// starts as an empty NormConfig element when the read returns null.
        /// </summary>
        private XElement _extendConfig;
        private List<LotteryDataNorm> _sysNorms;
        /// <summary>
        /// Only user norms can be replaced or deleted; the system norm list is fixed after
        /// construction.
        /// </summary>
        private List<LotteryDataNorm> _userNorms;
        /// <summary>
        /// Cached plan objects, rebuilt by LoadPlans after each plan save, so callers get new
        /// instances after a save.
        /// </summary>
        private List<IDataPlan> _plans;

        public event EventHandler NormsCollectionChanged;
        public event EventHandler PlansCollectionChanged;
        public event EventHandler ReportsCollectionChanged;

        /// <summary>
        /// 指标和计划分组的排列序号
        /// </summary>
        public static Dictionary<string, int> GroupIndex { get; private set; }

        public XElement SysNormConfig { get; private set; }
        public LotteryPlayType[] PlayTypes { get; private set; }

        public CoreNormManager(string normXml, string extendPath) {
            this.SysNormConfig = XElement.Parse(normXml);
            this._extendPath = extendPath;
            this._extendConfig = FileSystem.ReadXElementWithSafe(extendPath) ?? new XElement("NormConfig");

            // GroupIndex is static, so each construction replaces the order for every user of the
            // class. Each index is taken from Count at the moment it is set, so for Groups A, B, A
            // the result is A=2, B=1.
            GroupIndex = new Dictionary<string, int>();
            foreach (var item in Children(this.SysNormConfig, "Groups")) {
                GroupIndex[item.Attribute("Name").Value] = GroupIndex.Count;
            }
            // Maps from the system and user files are merged into one element and loaded together.
            // User norm maps are written back later by SaveUserNorms.
            LotteryDataNorm.LoadMaps(new XElement("Maps", Children(this.SysNormConfig, "Maps"), Children(this._extendConfig, "Maps")));
            // NumberIndexs is a comma list of position indexes: "0,1,2" becomes [0,1,2]. Empty
            // entries are dropped and a non-numeric entry throws. BeCombination defaults to false.
            this.PlayTypes = Children(this.SysNormConfig, "PlayTypes").Select(x => new LotteryPlayType(x.Attribute("Name").Value,
                x.Attribute("NumberIndexs").Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(y => Convert.ToInt32(y)),
                (bool?)x.Attribute("BeCombination") ?? false)).ToArray();
            this._sysNorms = Children(this.SysNormConfig, "Norms").Select(x => new LotteryDataNorm(x)).ToList();
            this._userNorms = Children(this._extendConfig, "Norms").Select(x => new LotteryDataNorm(x)).ToList();
            // Plans are built last because CreatePlan looks up norms by name in both norm lists.
            this.LoadPlans();
        }

        #region 指标

        public List<LotteryDataNorm> GetDataNormList() {
            // Returns a new sorted list, so callers can change it without touching the manager's
            // own lists.
            return this._sysNorms.Concat(this._userNorms).OrderBy(x => x, NormComparer.Default).ToList();
        }

        public LotteryDataNorm GetNorm(string name) {
            // System norms are searched first, so this returns a system norm over a user norm with
            // the same name. It returns null when nothing matches.
            return this._sysNorms.Concat(this._userNorms).FirstOrDefault(x => x.Name == name);
        }

        /// <summary>
        /// 指标名称到指标表达式的对照表，供数据引擎展开表达式中的指标
        /// </summary>
        public Dictionary<string, string> GetAllNormMetaData() {
            var result = new Dictionary<string, string>();
            foreach (var item in this._sysNorms.Concat(this._userNorms)) {
                // User norms come later in the sequence, so here a user norm overwrites a system
                // norm of the same name.
                result[item.Name] = item.Expression;
            }
            return result;
        }

        /// <summary>
        /// 当前彩种各号码位置的基本变量，顺序与开奖号码一致
        /// </summary>
        public DataVariable[] NewBasicNormVariables() {
            // New variables are made on each call, so each caller gets its own set to fill with
            // data.
            return CoreApp.Current.CurrentLotteryInfo.NumberInfos.Select(x => new DataVariable(x.Name)).ToArray();
        }

        public string GetActualExpression(LotteryDataNorm norm) {
            return this.GetActualExpression(norm.Expression);
        }

        /// <summary>
        /// 将表达式中的指标名称逐层替换为指标表达式，得到只含基本变量的表达式
        /// </summary>
        public string GetActualExpression(string expression) {
            // Basic variable names are passed in so that a name matching a position is never
            // expanded, even if a norm shares it.
            return Expand(expression, this.GetAllNormMetaData(), this.NewBasicNormVariables().Select(x => x.Name).ToList());
        }

        private static string Expand(string expression, Dictionary<string, string> norms, List<string> variables) {
            return NameRegex.Replace(expression, m => {
                string value;
                // A basic variable or an unknown name is kept as it is, and a norm name is
                // replaced by its own expression, which is then expanded in turn. For example,
                // with S defined as "sum(A, B)", "max(S, C)" becomes "max(sum(A, B), C)". The
                // pattern refuses a name that is followed by "(", so "max" is never looked up.
                return variables.Contains(m.Value) || !norms.TryGetValue(m.Value, out value) ? m.Value : Expand(value, norms, variables);
            });
        }

        /// <summary>
        /// 检查指标代码。Result：1 通过，2 通过但名称已被用户指标使用，-1 代码或名称错误（Data为错误信息）；通过时Data为引用的指标名称
        /// </summary>
        public ObjectResult CheckNormCode(string code, string name = null) {
            var norms = this.GetAllNormMetaData();
            var variables = this.NewBasicNormVariables();
            if (name != null) {
                // The norm being edited is removed from the lookup table, so its own name is
                // neither available to the code nor reported as a dependency.
                norms.Remove(name);
            }
            try {
                // Compiling is the check itself: only a thrown exception counts as failure, and
                // the function that gets built is discarded.
                NumberFunction.CreateFunction(code, variables, norms, null);
            } catch (Exception ex) {
                // A DataEngineException supplies its stack error text; any other exception
                // supplies its message.
                return new ObjectResult(-1, ex is DataEngineException ? (ex as DataEngineException).GetStackErrorInfo() : ex.Message, "指标代码错误");
            }
            // Dependencies are the distinct norm names written directly in the code, minus basic
            // variable names. Names reached only through other norms are not listed.
            var depends = GetNames(code).Where(x => norms.ContainsKey(x) && !variables.Any(y => y.Name == x)).Distinct().ToList();
            if (name != null) {
                // The name is checked only after the code compiles, so a bad code is reported
                // before a bad name.
                if (this._sysNorms.Any(x => x.Name == name) || variables.Any(x => x.Name == name)) {
                    return new ObjectResult(-1, "“" + name + "”是系统指标的名称，请另外设置名称。", "指标名称错误");
                }
                if (this._userNorms.Any(x => x.Name == name)) {
                    return new ObjectResult(2, depends);
                }
            }
            return new ObjectResult(1, depends);
        }

        public void SaveNorm(LotteryDataNorm norm) {
            // Any user norm with the same name is removed first, so an edited norm keeps a single
            // entry, placed at the end of the list.
            this._userNorms.RemoveAll(x => x.Name == norm.Name);
            this._userNorms.Add(norm);
            this.SaveUserNorms();
        }

        public ObjectResult DeleteNorm(LotteryDataNorm norm) {
            var target = this._userNorms.FirstOrDefault(x => x.Name == norm.Name);
            if (target == null) {
                return new ObjectResult(-1, null, "系统指标不能删除。");
            }
            // Only user norms are scanned for references. The first one that lists the target in
            // DependencyNormNames blocks the delete.
            var user = this._userNorms.FirstOrDefault(x => x != target && x.DependencyNormNames != null && x.DependencyNormNames.Contains(target.Name));
            if (user != null) {
                return new ObjectResult(-1, null, "指标《" + user.Name + "》引用了此指标，不能删除。");
            }
            this._userNorms.Remove(target);
            this.SaveUserNorms();
            return new ObjectResult(1, null, "指标删除成功。");
        }

        private void SaveUserNorms() {
            // Both sections are rewritten from the in-memory list. Maps keeps only maps that are
            // named by user norms and present in the loaded table, each written once.
            this.UserElement("Norms").ReplaceNodes(this._userNorms.Select(x => x.ToXml()));
            this.UserElement("Maps").ReplaceNodes(this._userNorms.Where(x => x.MapName != null && LotteryDataNorm.Maps.ContainsKey(x.MapName)).Select(x => x.MapName).Distinct()
                .Select(x => new XElement("Map", new XAttribute("Name", x), LotteryDataNorm.Maps[x].Select(y => new XElement("Item", new XAttribute("Key", y.Key), new XAttribute("Value", y.Value))))));
            // The file is written before NormsCollectionChanged is raised.
            this.SaveExtendConfig();
            if (this.NormsCollectionChanged != null) {
                this.NormsCollectionChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        #region 玩法

        /// <summary>
        /// 检查已展开的表达式是否只用到玩法包含的号码位置。Result：1 通过，0 不通过（Remarks为超出玩法的号码位置）
        /// </summary>
        public ResultBase CheckExpForPlayType(string exp, LotteryPlayType playType) {
            var numberInfos = CoreApp.Current.CurrentLotteryInfo.NumberInfos;
            // Names are taken from the expression as given, so the caller must pass an expanded
            // expression. Names that are not positions are ignored. For example, with positions
            // [A,B,C] and NumberIndexs [1,2], A has index 0, so the result is 0 with Remarks "A".
            foreach (var name in GetNames(exp)) {
                int index = numberInfos.FindIndex(x => x.Name == name);
                if (index != -1 && !playType.NumberIndexs.Contains(index)) {
                    return new ResultBase() { Result = 0, Remarks = name };
                }
            }
            return new ResultBase() { Result = 1, Remarks = "" };
        }

        /// <summary>
        /// 检查指标是否适用于玩法。Result：1 适用，0 不适用（Remarks为指标名称）
        /// </summary>
        public ResultBase CheckNormForPlayType(LotteryDataNorm norm, LotteryPlayType playType) {
            // The norm is expanded first so that positions used through nested norms are found. On
            // failure, the position name in Remarks is replaced by the norm name.
            var result = this.CheckExpForPlayType(this.GetActualExpression(norm), playType);
            if (result.Result == 0) {
                result.Remarks = norm.Name;
            }
            return result;
        }

        #endregion

        #region 计划

        public List<IDataPlan> GetDataPlanList() {
            // Returns a copy of the list, so callers can sort or filter it freely; the plan
            // objects themselves are shared.
            return new List<IDataPlan>(this._plans);
        }

        public List<CustomPlanBuilder> GetAllCustomPlanBuilders() {
            return Children(this.SysNormConfig, "CustomPlanBuilders").Select(x => new CustomPlanBuilder(x)).ToList();
        }

        /// <summary>
        /// 保存自定义计划，同名的自定义计划被覆盖。支持公式（GSPlan）、定位（DSPlan）、趣味（DWDSPlan），dataPositions为指标名称；麻吃（MCPlan），dataPositions为关键号码
        /// </summary>
        public ObjectResult SaveCustomPlan(string name, PlanType type, DMSMType dmsm, List<string> dataPositions, string remark) {
            // Other types return -1 without touching the file.
            if (type != PlanType.GSPlan && type != PlanType.MCPlan && type != PlanType.DSPlan && type != PlanType.DWDSPlan) {
                return new ObjectResult(-1, null, "不支持此类自定义计划。");
            }
            var plans = this.UserElement("Plans");
            // A user plan with the same name is removed first, so saving again overwrites it.
            // System plans live in the other configuration and are never affected.
            plans.Elements().Where(x => (string)x.Attribute("Name") == name).Remove();
            plans.Add(new XElement("Plan", new XAttribute("Type", type.ToString()), new XAttribute("Name", name),
                new XAttribute("Group", CustomPlanBuilder.GROUP), new XAttribute("DSType", (int)dmsm),
                new XAttribute(type == PlanType.MCPlan ? "KeyNumbers" : "Norms", dataPositions.ToSplitString(",")),
                new XAttribute("Description", remark ?? "")));
            this.SavePlans();
            return new ObjectResult(1, null, "自定义计划保存成功。");
        }

        public ObjectResult DeleteCustomPlan(IDataPlan plan) {
            // Only the user Plans section is searched, so a system plan gives -1.
            var item = this.UserElement("Plans").Elements().FirstOrDefault(x => (string)x.Attribute("Name") == plan.Name);
            if (item == null) {
                return new ObjectResult(-1, null, "只能删除自定义计划。");
            }
            item.Remove();
            this.SavePlans();
            return new ObjectResult(1, null, "自定义计划删除成功。");
        }

        private void SavePlans() {
            // The order is save, rebuild, then raise PlansCollectionChanged, so handlers that call
            // GetDataPlanList get the new objects.
            this.SaveExtendConfig();
            this.LoadPlans();
            if (this.PlansCollectionChanged != null) {
                this.PlansCollectionChanged(this, EventArgs.Empty);
            }
        }

        private void LoadPlans() {
            // System plans come first, then user plans. Types that CreatePlan does not handle give
            // null and are dropped.
            this._plans = Children(this.SysNormConfig, "Plans").Concat(Children(this._extendConfig, "Plans")).Select(x => this.CreatePlan(x)).Where(x => x != null).ToList();
        }

        /// <summary>
        /// 按Type创建计划，Norms（或Norm）为计划使用的指标名称
        /// </summary>
        private IDataPlan CreatePlan(XElement config) {
            // Norms wins over Norm, and with neither attribute the list is empty. A name that
            // matches no norm stays in the list as a null entry, because GetNorm returns null.
            string names = (string)config.Attribute("Norms") ?? (string)config.Attribute("Norm") ?? "";
            var norms = names.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(x => this.GetNorm(x)).ToList();
            IDataPlan plan;
            // A Type that is not a PlanType name throws from Enum.Parse. Single-norm types take
            // norms[0] and need at least one name.
            switch ((PlanType)Enum.Parse(typeof(PlanType), config.Attribute("Type").Value)) {
                case PlanType.BasicNormPlan: plan = new BasicNormPlan(norms[0], (DMSMType)(int)config.Attribute("DSType")); break;
                case PlanType.DSPlan: plan = new DSPlan(norms); break;
                case PlanType.DWDSPlan: plan = new DWDSPlan(norms); break;
                case PlanType.LXDSPlan: plan = new LXDSPlan(norms); break;
                case PlanType.GSPlan: plan = new GSPlan(norms); break;
                case PlanType.JXPlan: plan = new JXPlan(norms); break;
                case PlanType.ExtendNormPlan: plan = new ExtendNormPlan(norms); break;
                case PlanType.Extend_DXPlan: plan = new Extend_DXPlan(norms); break;
                case PlanType.MCPlan: plan = new MCPlan(); break;
                case PlanType.Extend_YLHZPlan: plan = new Extend_YLHZPlan(norms[0]); break;
                case PlanType.Extend_YLHZDSPlan: plan = new Extend_YLHZDSPlan(norms[0]); break;
                default: return null;
            }
            // LoadXml runs after construction, so each plan reads its remaining settings from the
            // same element.
            plan.LoadXml(config);
            return plan;
        }

        #endregion

        #region 分析方案

        public List<LotteryReport> GetDataReportList() {
            // Reports are built fresh on each call, system reports before user reports. Norm names
            // that match no norm are skipped.
            return Children(this.SysNormConfig, "Reports").Concat(Children(this._extendConfig, "Reports")).Select(x => {
                var report = new LotteryReport() { Name = x.Attribute("Name").Value };
                report.ApplyConfig(x);
                report.Norms = x.Elements("Norm").Select(y => this.GetNorm(y.Attribute("Name").Value)).Where(y => y != null).Select(y => new ReportNorm() { Norm = y }).ToList();
                return report;
            }).ToList();
        }

        /// <summary>
        /// Result：1 可用，-2 为系统分析方案名称，-3 已有同名的自定义分析方案
        /// </summary>
        public ObjectResult CheckReportName(string name) {
            // System names are checked first, so a name found in both sections gives -2.
            if (Children(this.SysNormConfig, "Reports").Any(x => x.Attribute("Name").Value == name)) {
                return new ObjectResult(-2, null, "“" + name + "”是系统分析方案的名称，请另外设置名称。");
            }
            if (Children(this._extendConfig, "Reports").Any(x => x.Attribute("Name").Value == name)) {
                return new ObjectResult(-3, null, "分析方案“" + name + "”已存在，要覆盖吗？");
            }
            return new ObjectResult(1);
        }

        public ObjectResult SaveReport(LotteryReport report, bool overwrite) {
            var check = this.CheckReportName(report.Name);
            // A system name always blocks the save. A user name blocks only when overwrite is
            // false, and then the check result is returned unchanged.
            if (check.Result == -2 || (check.Result == -3 && !overwrite)) {
                return check;
            }
            var reports = this.UserElement("Reports");
            // Removing by name first keeps one entry per name once the new config is appended.
            reports.Elements().Where(x => x.Attribute("Name").Value == report.Name).Remove();
            reports.Add(report.GetConfig());
            this.SaveReports();
            return new ObjectResult(1, null, "分析方案保存成功。");
        }

        public ObjectResult DeleteReport(string name) {
            // Only the user Reports section is searched, so an unknown name also gets the
            // system-report message.
            var item = Children(this._extendConfig, "Reports").FirstOrDefault(x => x.Attribute("Name").Value == name);
            if (item == null) {
                return new ObjectResult(-1, null, "系统分析方案不能删除。");
            }
            item.Remove();
            this.SaveReports();
            return new ObjectResult(1, null, "分析方案删除成功。");
        }

        private void SaveReports() {
            this.SaveExtendConfig();
            if (this.ReportsCollectionChanged != null) {
                this.ReportsCollectionChanged(this, EventArgs.Empty);
            }
        }

        #endregion

        private static IEnumerable<XElement> Children(XElement config, string name) {
            XElement el = config.Element(name);
            // A missing section yields an empty sequence, so callers can enumerate it without null
            // checks.
            return el == null ? Enumerable.Empty<XElement>() : el.Elements();
        }

        private static IEnumerable<string> GetNames(string exp) {
            // A name is a run of characters other than whitespace, parentheses, commas and
            // brackets that is not followed by "(". Operators written against a name become part
            // of the token, and numbers match too. Callers discard tokens that are neither norms
            // nor positions.
            return NameRegex.Matches(exp).Select(m => m.Value);
        }

        private XElement UserElement(string name) {
            // The section is created and attached on first use, so later saves include it.
            XElement el = this._extendConfig.Element(name);
            if (el == null) {
                el = new XElement(name);
                this._extendConfig.Add(el);
            }
            return el;
        }

        private void SaveExtendConfig() {
            // Every save writes the whole user configuration.
            FileSystem.SaveSafeFileForString(this._extendConfig.ToString(), this._extendPath);
        }
    }
}
