/*
 * Builds the basic condition page for one lottery play type as a WPF panel of number-range parts,
 * output-setting conditions and data-norm conditions. Init creates the number-range parts from the
 * lottery's number groups and the other two kinds from a template XML. It keeps them in a list and
 * two dictionaries keyed by template ID, which every later method shares. GetConfig saves the
 * RongCuo and MinRongCuo editor values and each part to XML, and SetConfig first calls
 * ClearCondition and then loads the matching parts back. GetFunctionMetadata collects the
 * expressions of enabled parts and, when RongCuo is non-zero, merges them into one range
 * expression whose bounds come from both editors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using ZalvaNex;
using ZalvaNex.Controls;

namespace ZalvaNex.CP.App
{
    public partial class DataGroup_BasicPage : UserControl,IGroupPage
    {
        
        /// <summary>
        /// Root element name for both the empty default template and the XML that GetConfig builds.
        /// </summary>
        public const string BASIC_GROUP = "Basic_Group";
        public LotteryPlayType CurrentPlayType { get; private set; }
        /// <summary>
        /// Template XML holding the OutputSetting and Norm_Condition elements; it is only read in
        /// this class, by Init to build parts and by ClearCondition to restore default
        /// ExpressionType values.
        /// </summary>
        XElement _basicModel;                                                                                             
        /// <summary>
        /// Number-range parts in the order they were added to the panel; SetConfig matches them by
        /// Group and RangeType, not by position.
        /// </summary>
        List<DataGroupPart_NumberRange> _numberRangeItems = new List<DataGroupPart_NumberRange>();     //号码形态
        /// <summary>
        /// Keyed by each template element's ID attribute; GetConfig writes that key back so
        /// SetConfig can find the same part again.
        /// </summary>
        Dictionary<string, DataGroupPart_OutputCondition> _outputConditions;  //条件框  
        Dictionary<string, DataGroupPart_NormCondition> _normConditions;      //数据特征条件框
        /// <summary>
        /// A null template becomes an empty Basic_Group element, so only number-range parts can
        /// appear; CurrentPlayType must be set before Init, which reads it.
        /// </summary>
        public DataGroup_BasicPage(LotteryPlayType playType,XElement basicModel=null)
        {
            this.InitializeComponent();
            this.CurrentPlayType = playType;
            this._basicModel = basicModel ?? new XElement(BASIC_GROUP);
            Init();
        }

        #region  清空设置
        //清空设置 
        private void Button_Reset_Click_1(object sender, RoutedEventArgs e)
        {
            // Clearing happens only when the user confirms with OK; Cancel leaves every condition
            // as it is.
            if (RGBMessageBox.Show("确定要清除所有基本（形态特征）条件吗？", "确认提示", Window.GetWindow(this), RGBMesType.Question, RGBMesButtons.OKCancel) == RGBMesResult.OK)
                ClearCondition();
        #endregion 
        }
        /// <summary>
        /// Rebuilds the panel from scratch: number-range parts first, then output conditions, then
        /// norm conditions, which is also their order in the panel.
        /// </summary>
        private void Init()
        {
            this.Grid_NoModel.Children.Clear();
            this.Grid_NoModel.Visibility = Visibility.Collapsed;

            this.WrapPanel_BasicModel.Children.Clear();
            this.Grid_BasicModel.Visibility = Visibility.Visible;

            //union轻量化：过滤无用条件
            int currentPlayType = this.CurrentPlayType.NumberIndexs.Count;
            // Span of all number values across NumberInfos, e.g. MinValue 0 and MaxValue 9 give 9
            // - 0 + 1 = 10; a play type with 10 number indexes then equals it and gets no
            // number-range parts.
            int allPlayType= CoreApp.Current.CurrentLotteryInfo.NumberInfos.Max(x => x.MaxValue) - CoreApp.Current.CurrentLotteryInfo.NumberInfos.Min(x => x.MinValue) + 1;
           

            this._numberRangeItems = new List<DataGroupPart_NumberRange>();
            if (currentPlayType != allPlayType)
            {
                // A group qualifies if at least one of its indexes belongs to the play type; one
                // shared index is enough, hence the break.
                foreach (KeyValuePair<string, List<int>> item in CoreApp.Current.CurrentLotteryInfo.NumberGroups)
                {
                    bool isGroup = false;
                    foreach (int index in item.Value)
                    {
                        if (this.CurrentPlayType.NumberIndexs.Contains(index))
                        {
                            isGroup = true;//如果该页面存在这种条件
                            break;
                        }
                    }
                    if (isGroup)
                    {
                        string groupName = item.Key;

                        // Groups with more than one index get DanMa and TuoDan parts in addition
                        // to the ShaMa part that every qualifying group gets; a one-index group
                        // only gets ShaMa.
                        if (item.Value.Count > 1)//胆码
                        {
                            DataGroupPart_NumberRange part_DanMa = new DataGroupPart_NumberRange(this.CurrentPlayType, groupName, RangeType.DanMa, ConditionPresentType.Chart)
                            {

                            };
                            this._numberRangeItems.Add(part_DanMa);
                            this.WrapPanel_BasicModel.Children.Add(part_DanMa);

                            //拖码
                            DataGroupPart_NumberRange part_TuoDan = new DataGroupPart_NumberRange(this.CurrentPlayType, groupName, RangeType.TuoDan, ConditionPresentType.Chart)
                            {

                            };
                            this._numberRangeItems.Add(part_TuoDan);
                            this.WrapPanel_BasicModel.Children.Add(part_TuoDan);
                        }

                        //杀号
                        DataGroupPart_NumberRange part_cutnumber = new DataGroupPart_NumberRange(this.CurrentPlayType, groupName, RangeType.ShaMa, ConditionPresentType.Chart)
                        {

                        };
                        this._numberRangeItems.Add(part_cutnumber);
                        this.WrapPanel_BasicModel.Children.Add(part_cutnumber);
                    }
                }
               
            }

            //出号设置
            this._outputConditions = new Dictionary<string, DataGroupPart_OutputCondition>();
            foreach (XElement outputXml in this._basicModel.Elements("OutputSetting"))
            {
                DataGroupPart_OutputCondition condition = new DataGroupPart_OutputCondition(this.CurrentPlayType,"")
                {
                   
                };
                condition.LoadXml(outputXml);
                condition.CanConditionDelete = false;
                // Dictionary.Add throws on a duplicate ID, and a missing ID attribute throws
                // before the part is stored, so each template ID must be present and unique.
                this._outputConditions.Add(outputXml.Attribute("ID").Value, condition);
                this.WrapPanel_BasicModel.Children.Add(condition);
            }

            //数据特征
            this._normConditions = new Dictionary<string, DataGroupPart_NormCondition>();
            List<LotteryDataNorm> normList = CoreApp.CurApp.CurClient.NormManager.GetDataNormList();
            
            foreach (var itemXml in  this._basicModel.Elements("Norm_Condition"))
            {
                // First throws if no norm from the NormManager has the name in the Norm attribute,
                // so the template may only name existing norms.
                LotteryDataNorm dataNorm = normList.First(x => x.Name == itemXml.Attribute("Norm").Value);
                DataGroupPart_NormCondition condition = new DataGroupPart_NormCondition(dataNorm,ConditionPresentType.Auto){
                    
                };
                condition.CanConditionDelete = false;
                this._normConditions.Add(itemXml.Attribute("ID").Value, condition);
                this.WrapPanel_BasicModel.Children.Add(condition);

                condition.LoadXml(itemXml);
            }  
        }

        //获得配置信息
        public ObjectResult GetConfig()
        {
            // Result is always 1; the two editor values are stored as attributes and each part
            // goes under its own container element.
            ObjectResult result = new ObjectResult(0);
            XElement xml = new XElement(BASIC_GROUP);
            int minRongCuo = (int)NumberEditor_RongCuo_0.Value;
            int rongCuo = (int)NumberEditor_RongCuo.Value;
            xml.Add(new XAttribute("RongCuo", rongCuo));
            xml.Add(new XAttribute("MinRongCuo", minRongCuo));

            XElement numberRangeRootXml = new XElement("NumberRangeItems");
            foreach (var item in this._numberRangeItems)
            {
                XElement itemXml = item.ToXml();
                // A number-range part whose ToXml gives null is left out, and SetConfig then
                // leaves that part in its cleared state.
                if (itemXml != null)
                    numberRangeRootXml.Add(itemXml);
            }
            xml.Add(numberRangeRootXml);

            XElement normRootXml = new XElement("NormConditions");
            foreach (var item in this._normConditions)
            {
                XElement itemXml = item.Value.ToXml();
                // The dictionary key is added as ID so SetConfig can match it; SetConfig only
                // reads children named Norm_Condition, so the element from ToXml must carry that
                // name to load back.
                itemXml.Add(new XAttribute("ID", item.Key));
                normRootXml.Add(itemXml);
            }
            xml.Add(normRootXml);

            XElement outputRootXml = new XElement("OutputConditions");
            foreach (var item in this._outputConditions)
            {
                XElement itemXml = item.Value.ToXml();
                // As with norms, SetConfig only reads children named OutputSetting and matches
                // them by this ID.
                itemXml.Add(new XAttribute("ID", item.Key));
                outputRootXml.Add(itemXml);
            }
            xml.Add(outputRootXml);

            result.Result = 1;
            result.Data = xml;
            return result;
        }

        public void SetConfig(System.Xml.Linq.XElement config)
        {
            // Clearing first means any part absent from config reverts to its empty default; a
            // null config therefore leaves everything cleared.
            this.ClearCondition();
           
            if (config == null)    
                return;
            #region 新格式                                       
            //新格式
            {

                var attr = config.Attribute("MinRongCuo");
                if (attr != null)
                {
                    this.NumberEditor_RongCuo_0.Value = Convert.ToInt32(attr.Value);
                }

                attr = config.Attribute("RongCuo");
                if (attr != null)
                {
                    this.NumberEditor_RongCuo.Value = Convert.ToInt32(attr.Value);
                }

                XElement NumberRangeItems = config.Element("NumberRangeItems");
                if (NumberRangeItems != null)
                {
                    foreach (var item in this._numberRangeItems)
                    {
                        // Each part takes the first child whose Group and RangeType attributes
                        // match its own; a child without a Group attribute throws when reached.
                        XElement xml = NumberRangeItems.Elements().FirstOrDefault(x => x.Attribute("Group").Value == item.Group && x.Attribute("RangeType").Value == item.RangeType.ToString());
                        if (xml != null)
                            item.LoadXml(xml);
                    }
                }

                
                XElement normConditions = config.Element("NormConditions");
                if (normConditions != null)
                {
                    foreach (XElement item in normConditions.Elements("Norm_Condition"))
                    {
                        string id = item.Attribute("ID").Value;
                        DataGroupPart_NormCondition condition = null;
                        // IDs not in the current template are ignored, so only parts whose IDs
                        // still exist are restored.
                        if (this._normConditions.TryGetValue(id, out condition))
                        {
                            condition.LoadXml(item);
                        }
                    }
                }

                XElement outputConditions = config.Element("OutputConditions");
                if (outputConditions != null)
                {
                    foreach (XElement item in outputConditions.Elements("OutputSetting"))
                    {
                        string id = item.Attribute("ID").Value;
                        DataGroupPart_OutputCondition condition = null;
                        if (this._outputConditions.TryGetValue(id, out condition))
                        {
                            condition.LoadXml(item);
                        }
                    }
                }
            #endregion     
            }
        }

        //获得其他组功能配置信息
        public ObjectResult GetFunctionMetadata()
        {
            // Result starts at 0 and stays 0 with no Data when no enabled part yields an
            // expression.
            ObjectResult result = new ObjectResult(0);
            List<string> conditions = new List<string>(this._numberRangeItems.Count);
            foreach (var item in this._numberRangeItems)
            {
                if (item.IsConditionEnabled == false)//如果条件被禁止
                    continue;

                ConditionExpData expData = item.Expression;
                // A Result of -1 stops the whole collection at the first failing part, reporting
                // its title and remarks; a Result of 0 means the part adds nothing.
                if (expData.Result == -1)
                {
                    result.Result = -1;
                    result.Remarks = item.ConditionTitle + "：" + expData.Remarks;
                    return result;
                }
                else if (expData.Result != 0)
                {
                    conditions.Add(expData.Data.ToString());
                }
            }

            // Norm conditions are checked after number ranges and before output conditions, which
            // fixes both the expression order and which error is reported first.
            foreach (var item in this._normConditions.Values)
            {
                if (item.IsConditionEnabled == false)//如果条件被禁止
                    continue;


                ConditionExpData expData = item.Expression;
                if (expData.Result == -1)
                {
                    result.Result = -1;
                    result.Remarks = item.ConditionTitle + "：" + expData.Remarks;
                    return result;
                }
                else if (expData.Result != 0)
                {
                    conditions.Add(expData.Data.ToString());
                }
            }

            foreach (var item in this._outputConditions.Values)
            {
                if (item.IsConditionEnabled == false)//如果条件被禁止
                    continue;
                ConditionExpData expData = item.Expression;
                if (expData.Result == -1)
                {
                    result.Result = -1;
                    result.Remarks = item.ConditionTitle + "：" + expData.Remarks;
                    return result;
                }
                else if (expData.Result != 0)
                {
                    conditions.Add(expData.Data.ToString());
                }
            }

            if (conditions.Count > 0 )
            {
                int rongCuo = (int)this.NumberEditor_RongCuo.Value;
                int minRongCuo = (int)this.NumberEditor_RongCuo_0.Value;
                // With RongCuo 0 each expression is returned separately and MinRongCuo is not
                // used.
                if (rongCuo == 0)//如果容错为0
                {
                    result.Result = 1;
                    result.Data = conditions;
                }
                else
                {
                    // Otherwise all expressions become one 范围 expression whose last two arguments
                    // are count minus RongCuo and count minus MinRongCuo; e.g. 3 expressions with
                    // RongCuo 1 and MinRongCuo 0 give 2 and 3.
                    StringBuilder str = new StringBuilder();
                    str.Append("范围(");
                    // The 相加 wrapper is added only for more than one expression; a single
                    // expression goes in bare.
                    if (conditions.Count > 1)//如果超过一行
                        str.Append("相加(");
                    str.Append(conditions.ToSplitString(","));
                    if (conditions.Count > 1)
                        str.Append(")");
                    str.Append(",");
                    str.Append((conditions.Count - rongCuo));
                    str.Append(",");
                    str.Append((conditions.Count - minRongCuo));
                    str.Append(")");
                    result.Result = 1;
                    result.Data = new List<string>() { str.ToString() };
                }
            }
            return result;
        }

        public void AddCondition(IGroupCondition condition)
        {
        }

        /// <summary>
        /// Resets both editors and every part to empty and enabled without rebuilding them;
        /// SetConfig relies on this to start from defaults.
        /// </summary>
        public void ClearCondition()
        {
            this.NumberEditor_RongCuo_0.Value = 0;
            this.NumberEditor_RongCuo.Value = 0;

            foreach (var item in this._numberRangeItems)
            {
                item.Value = "";
                item.IsConditionEnabled = true;
            }

            if (this._outputConditions != null)
            {
                foreach (var item in this._outputConditions.Values)
                {
                    // Title is rebuilt from NumberGroup, falling back to the plain title when
                    // NumberGroup is null.
                    item.ConditionTitle = item.NumberGroup != null ? item.NumberGroup + "出号设置" : "出号设置";
                    item.IsConditionEnabled = true;

                    item.Position = "";
                    item.Value = "";
                    item.HitCount = "";
                    item.HasExtendRule = false;
                }
            }

            if (this._normConditions != null)
            {
                List<XElement> temps = _basicModel.Elements("Norm_Condition").ToList();
                foreach (var item in this._normConditions)
                {
                    item.Value.IsConditionEnabled = true;
                    item.Value.Value = "";
                    // Keys came from this same template in Init, so the lookup finds a match;
                    // ExpressionType "1" restores Exclude, and any other value or a missing
                    // attribute restores Include.
                    XAttribute type = temps.First(x => x.Attribute("ID").Value == item.Key).Attribute("ExpressionType");
                    if (type != null)
                    {
                        item.Value.ExpressionType = type.Value == "1" ? ConditionType.Exclude : ConditionType.Include;
                    }
                    else
                    {
                        item.Value.ExpressionType = ConditionType.Include;
                    }
                }
            }
        }

        //应用全局信息
        public void ApplyChangedGlobalInfo()
        {
        }

        public bool IsFrozen
        {
            get;set;
        }

        public void Release()
        {
        }

        public void NotifyChangedGlobalInfo(GlobalInfoType changeType,params object[] p)
        {
        }
    }
}
