/*
 * Builds a code list for one norm from recent history. Starting at the draw's value at this norm's
 * position, it collects distinct values while walking back through earlier data vectors, then tops
 * up the list with the lowest unused values in the norm's range. The constructor finds that
 * position by matching the norm's name in the current lottery's number list and derives the size
 * limits; LoadXml then supplies the name, group, code type and defaults. CheckDMSMCorrection and
 * GetGroupExpression both depend on DSType: DingMa treats membership in the list as a hit, while
 * any other type treats absence as a hit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalvaNex.DataEngine;
using System.Xml.Linq;
using ZalvaNex;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 表示 前期计划
    /// </summary>
    public class Extend_QianQiPlan : NotifyPropertyChangedBase, IDataPlan
    {
        public const string DEFAULT_GROUPNAME = "前期计划系列";

        public Extend_QianQiPlan(LotteryDataNorm norm)
        {
            this.Norm = norm;
            // The upper limit is the range width minus the count of FN entries; for example,
            // MinValue 0, MaxValue 9 and 2 FN entries give 9 - 0 - 2 = 7.
            this.MaxDMSMCount = (int)this.Norm.MaxValue - (int)this.Norm.MinValue - this.Norm.FN.Count;
            this.MinDMSMCount = 1;
            // LoadXml overwrites this value whenever config is not null, so the norm's own Index
            // survives only when no configuration is loaded.
            this.Index = norm.Index;
            int i = 0;
            // Walks the lottery's numbers by name, and continue skips the increment on a match. If
            // no name matches, _numberIndex stays 0.
            foreach ( var n in CoreApp.Current.CurrentLotteryInfo.NumberInfos )
            {
                if ( n.Name == norm.Name )
                {
                    _numberIndex = i;
                    continue;
                }
                i++;
            }
        }
        /// <summary>
        /// Index into data.Data of the number vector that GetDMSM starts from.
        /// </summary>
        int _numberIndex;

        #region IDataPlan 成员

        /// <summary>
        /// 获取或设置 排序序数
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// 获取或设置名称
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 获取或设置计划系列组名称
        /// </summary>
        public string Group { get; private set; }

        public string Description { get; private set; }

        List<PlanParameter> _parameters = new List<PlanParameter>();

        public List<PlanParameter> Parameters
        {
            get { return _parameters; }
        }

        PlanParameter _curParameterCopy;

        /// <summary>
        /// 获取或设置当前参数
        /// </summary>
        public PlanParameter CurParameterCopy
        {
            get { return _curParameterCopy; }
            set
            {
                // Only a different reference is stored and raises the "CurrentParameter"
                // notification.
                if ( _curParameterCopy == value )
                    return;
                _curParameterCopy = value;
                this.RaisePropertyChanged( "CurrentParameter" );
            }
        }

        /// <summary>
        /// 获取或设置标准
        /// </summary>
        public LotteryDataNorm Norm
        {
            get;
            private set;
        }


        /// <summary>
        /// 获取或设置顶码胆码的类型
        /// </summary>
        public DMSMType DSType
        {
            get;
            private set;
        }

        /// <summary>
        /// 获取最大  顶/胆 码量
        /// </summary>
        public int MaxDMSMCount
        {
            get;
            private set;
        }

        /// <summary>
        /// 获取最小  顶/胆 码量
        /// </summary>
        public int MinDMSMCount
        {
            get;
            private set;
        }


        /// <summary>
        /// 获取默认 顶/胆 码量
        /// </summary>
        public int DefaultDSCount
        {
            get;
            private set;
        }


        /// <summary>
        /// 获取默认 周期
        /// </summary>
        public int DefaultCycle
        {
            // The cycle is fixed at 1; LoadXml reads no DefaultCycle attribute for this plan.
            get { return 1; }
        }

        /// <summary>
        /// 加载xml配置
        /// </summary>
        public void LoadXml( XElement config )
        {
            if ( config == null )
                return;
            var p = config.Attribute( "DSType" );
            if ( p != null )
                this.DSType = (DMSMType)Convert.ToInt32( p.Value );

            p = config.Attribute( "Name" );
            if ( p != null )
                this.Name = p.Value;

            p = config.Attribute( "Group" );
            this.Group = p == null ? DEFAULT_GROUPNAME : p.Value;

            p = config.Attribute( "Description" );
            if ( p != null )
                this.Description = p.Value;

            p = config.Attribute( "DefaultDSCount" );
            // A missing DefaultDSCount falls back to 6.
            this.DefaultDSCount = p == null ? 6 : Convert.ToInt32( p.Value );

            p = config.Attribute( "Index" );
            // A missing Index attribute yields int.MaxValue, replacing the index taken from the
            // norm in the constructor.
            this.Index = p == null ? int.MaxValue : Convert.ToInt32( p.Value );
        }


        public override string ToString()
        {
            return this.Name;
        }

        NumberFunction _function;

        /// <summary>
        /// 获取或设置计算值的变量数据
        /// </summary>
        DataVariable[] _dataVaribles;

        /// <summary>
        /// 获取当期数据的等量顶胆码及对应的标准值
        /// </summary>
        /// <param name="data">当期数据</param>
        /// <returns>等量顶胆码及对应的标准值</returns>
        public DMSMObject GetDMSM( LotteryData data )
        {
            // num is the vector at this norm's position in the draw; the loop below follows its
            // PrevDataVector chain.
            var num = data.Data[_numberIndex];

            var val = GetNormValue( data );

            var dmsm = new List<int>( CurParameterCopy.DMSMCount );
            // Each pass either adds the current value or, if it is already present, steps back one
            // link, so the loop ends when DMSMCount distinct values are collected or the chain
            // reaches null. With DMSMCount 3 and values 5, 5, 2, 7 going back: 5 is added, two
            // steps skip the 5s, 2 is added, one step back, then 7 is added.
            while ( num != null && dmsm.Count < CurParameterCopy.DMSMCount )
            {
                var v = (int)num.Value;
                if ( !dmsm.Contains( v ) )
                    dmsm.Add( v );
                else
                    num = num.PrevDataVector;
            }
            // If history ran out, the remaining slots are filled with the smallest values in
            // MinValue..MaxValue not yet chosen. If the range has too few free values, the list
            // stays shorter than DMSMCount.
            if ( dmsm.Count < CurParameterCopy.DMSMCount )
            {
                for ( int i = (int)Norm.MinValue; i <= (int)Norm.MaxValue; i++ )
                {
                    if ( dmsm.Count >= CurParameterCopy.DMSMCount )
                        break;
                    if ( !dmsm.Contains( i ) )
                        dmsm.Add( i );
                }
            }

            var ret = new DMSMObject();
            // The list is sorted ascending, so the example above becomes [2, 5, 7].
            ret.ActualValue = dmsm = dmsm.OrderBy( x => x ).ToList();
            int r_numLen = Norm.MaxValue.ToString().Length;
            // With a map, each value is looked up as a float key and shown as its mapped text.
            // Unmapped values fall back to digits zero-padded to width r_numLen.
            if ( Norm.Map != null )
            {
                Dictionary<float, string> map = Norm.Map;
                List<string> list = new List<string>( dmsm.Count );
                foreach ( var m in dmsm )
                {
                    float key = m;
                    string val2 = key.ToString();
                    if ( map.TryGetValue( key, out val2 ) )
                        list.Add( val2 );
                    else
                        list.Add( key.ToString().PadLeft( r_numLen, '0' ) );
                }
                ret.PresentString = list.ToSplitString( " " );
                ret.QunFaString = list.ToSplitString( r_numLen > 1 ? " " : "" );
                ret.ValueList = list;
            }
            else
            {
                ret.PresentString = dmsm.ToSplitNumberString( r_numLen, " " );
                ret.QunFaString = dmsm.ToSplitNumberString( r_numLen, r_numLen > 1 ? " " : "" );
                ret.ValueList = dmsm.Select( x => x.ToString().PadLeft( r_numLen, '0' ) ).ToList();
            }
            return ret;
        }

        /// <summary>
        /// On first use, compiles the norm expression against a fresh variable array without a
        /// function cache. It then binds the play type's positions from the draw, evaluates, resets
        /// the function and clears the bindings. A NaN result falls back to MinValue, and the value
        /// is truncated to int.
        /// </summary>
        private int GetNormValue( LotteryData data )
        {
            if ( _function == null )
            {
                _dataVaribles = CoreClient.Current.NormManager.NewBasicNormVariables();
                _function = NumberFunction.CreateFunction( CoreClient.Current.NormManager.GetActualExpression( this.Norm ), _dataVaribles, null, null );
            }
            var indexs = CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs;
            for ( int i = 0; i < indexs.Count; i++ )
                _dataVaribles[indexs[i]].Data = data.Data[indexs[i]];
            var v = _function.GetData();
            _function.ResetData();
            for ( int i = 0; i < indexs.Count; i++ )
                _dataVaribles[indexs[i]].Data = null;
            if ( float.IsNaN( v ) )
                v = this.Norm.MinValue;
            return (int)v;
        }
        /// <summary>
        /// 检查顶码 胆码 的订正过期结果
        /// </summary>
        public ObjectResult CheckDMSMCorrection( LotteryData data, DMSMObject dmsm )
        {
            var val = GetNormValue( data );
            var ret = new ObjectResult();

            var actualValue = dmsm.ActualValue as List<int>;
            // For DingMa, a hit (int.MaxValue) means the norm value is in the list; for any other
            // type, a hit means it is absent. Otherwise Result is 0.
            if ( DSType == DMSMType.DingMa )
                ret.Result = actualValue.Contains( val ) ? int.MaxValue : 0;
            else
                ret.Result = !actualValue.Contains( val ) ? int.MaxValue : 0;

            ret.Data = CoreClient.Current.LotteryManager.GetDataStringForCurPlayType( data,CoreApp.Current.CurrentLotteryInfo.NumberStringLen > 1 ? " " : "" );
            return ret;
        }

        /// <summary>
        /// 做成分组规则表达式
        /// </summary>
        public string GetGroupExpression( DMSMObject dmsm )
        {
            var actualValue = dmsm.ActualValue as List<int>;
            // Gives 在(name,v1,v2,...) for DingMa and 不在(name,...) otherwise, matching the hit test
            // in CheckDMSMCorrection.
            if ( DSType == DMSMType.DingMa )
                return string.Concat( "在(", Norm.Name, ",", actualValue.ToSplitString( "," ), ")" );
            else
                return string.Concat( "不在(", Norm.Name, ",", actualValue.ToSplitString( "," ), ")" );
        }
        #endregion
    }
}
