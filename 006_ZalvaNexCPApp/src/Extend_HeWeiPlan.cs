/*
 * Computes a single tail-sum code for a draw from a list of norms. Each norm's expression is
 * compiled once, on first use, into a NumberFunction bound to shared data variables; these are
 * evaluated against the draw, and their values are summed modulo 10, with 0 mapped to 10. GetDMSM
 * packages that code into display strings. CheckDMSMCorrection tests whether the code appears
 * among draw positions 2 to 6, and GetGroupExpression turns it into an any-of rule over all norms.
 * LoadXml fills name, group and defaults from attributes, and CurParameterCopy must be set before
 * GetDMSM is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZalvaNex.DataEngine;
using System.Xml.Linq;
using ZalvaNex;

namespace ZalvaNex.CP.App
{
    /// <summary>
    /// 表示 和尾计划
    /// </summary>
    public class Extend_HeWeiPlan : NotifyPropertyChangedBase,IDataPlan
    {
        public const string DEFAULT_GROUPNAME = "自定基础系列";

        /// <summary>
        /// Copies the given norms into a new list, so later additions or removals in the caller's
        /// collection do not change the plan. Both code-count limits are fixed at 1 because GetDMSM
        /// adds exactly one value.
        /// </summary>
        public Extend_HeWeiPlan(IEnumerable<LotteryDataNorm> norms)
        {
            this.Norms = new List<LotteryDataNorm>( norms );
            this.MaxDMSMCount = 1;
            this.MinDMSMCount = 1;
        }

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

        public string Description { get; set; }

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
            // Only a different reference is stored and raises the change notification named
            // "CurrentParameter"; assigning the same object does nothing.
            set
            {
                if ( _curParameterCopy == value )
                    return;
                _curParameterCopy = value;
                this.RaisePropertyChanged( "CurrentParameter" );
            }
        }

        /// <summary>
        /// 获取或设置标准
        /// </summary>
        public List<LotteryDataNorm> Norms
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
            get;
            private set;
        }

        /// <summary>
        /// 加载xml配置
        /// </summary>
        public void LoadXml( XElement config )
        {
            // A null config leaves every property at its constructor or previous value.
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
            // Without the attribute the default is min(10, (MaxDMSMCount + 1) / 3 + 1); with
            // MaxDMSMCount fixed at 1 this is 2 / 3 + 1 = 0 + 1 = 1 under integer division.
            this.DefaultDSCount = p == null ? Math.Min( 10, ( MaxDMSMCount + 1 ) / 3 + 1 ) : Convert.ToInt32( p.Value );

            p = config.Attribute( "DefaultCycle" );
            this.DefaultCycle = p == null ? 3 : Convert.ToInt32( p.Value );

            p = config.Attribute( "Index" );
            // A missing Index attribute becomes int.MaxValue, the largest possible ordering value.
            this.Index = p == null ? int.MaxValue : Convert.ToInt32( p.Value );
        }


        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Holds one compiled function per entry of Norms, in the same order; it stays null until
        /// Init runs on the first call to GetNormValue.
        /// </summary>
        NumberFunction[] _functions;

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
            // Holds one truncated integer per norm, in Norms order.
            int[] vals = GetNormValue( data );

            var TotalValue = CurParameterCopy.Modulus;

            var num = MaxDMSMCount;

            var dmsm = new List<int>( CurParameterCopy.DMSMCount );
            // Sums all norm values and keeps the last digit, mapping 0 to 10, so a non-negative
            // sum gives a code in 1..10. For example, 3 + 8 + 9 = 20 gives 0 and then 10, while 4
            // + 5 gives 9.
            var hewei = 0;
            foreach ( var val in vals )
                hewei += val;
            hewei = hewei % 10;
            if ( hewei == 0 )
                hewei = 10;
            dmsm.Add( hewei );

            var ret = new DMSMObject();
            ret.ActualValue = dmsm = dmsm.OrderBy( x => x ).ToList();
            // Digit width comes from the widest MaxValue among the norms; a maximum of 10 gives
            // width 2, so 7 is shown as "07". Norms must be non-empty or Max throws.
            int r_numLen = Norms.Max( x => x.MaxValue ).ToString().Length;
            ret.PresentString = dmsm.ToSplitNumberString( r_numLen, " " );
            // The compact form drops the separator only when every value is a single digit.
            ret.QunFaString = dmsm.ToSplitNumberString( r_numLen, r_numLen > 1 ? " " : "" );
            ret.ValueList = dmsm.Select( x => x.ToString().PadLeft( r_numLen, '0' ) ).ToList();
            return ret;
        }

        /// <summary>
        /// 检查顶码 胆码 的订正过期结果
        /// </summary>
        public ObjectResult CheckDMSMCorrection( LotteryData data, DMSMObject dmsm )
        {
            var ret = new ObjectResult();
            var actualValue = dmsm.ActualValue as List<int>;
            ret.Result = 0;
            // Only positions 2 through 6 of data.Data are tested, so the draw needs at least seven
            // entries. Result becomes int.MaxValue if any of them equals a value in the list,
            // otherwise it stays 0.
            for ( int i = 2; i < 7; i++ )
            {
                if ( actualValue.Contains( (int)data.Data[i].Value ) )
                    ret.Result = int.MaxValue;
            }
            // The draw text for the current play type is separated by spaces only when numbers are
            // wider than one character.
            ret.Data = CoreClient.Current.LotteryManager.GetDataStringForCurPlayType( data, CoreApp.Current.CurrentLotteryInfo.NumberStringLen > 1 ? " " : "" );
            return ret;
        }


        /// <summary>
        /// 做成分组规则表达式
        /// </summary>
        public string GetGroupExpression( DMSMObject dmsm )
        {
            var actualValue = dmsm.ActualValue as List<int>;
            var ret = new StringBuilder();
            ret.Append( "或(" );
            // Appends one clause per norm, giving 或(在(name1,values),在(name2,values)), with the
            // same value list in every clause.
            for ( int i = 0; i < Norms.Count; i++ )
            {
                ret.Append( "在(" );
                ret.Append( Norms[i].Name );
                ret.Append( "," );
                ret.Append( actualValue.ToSplitString( "," ) );
                ret.Append( ")" );
                ret.Append( "," );
            }
            // Removes the comma left after the last clause before the closing parenthesis is
            // added.
            ret.Remove( ret.Length - 1, 1 );
            ret.Append( ")" );
            return ret.ToString();
        }
        #endregion

        /// <summary>
        /// 初始化
        /// </summary>
        void Init()
        {
            // All functions are compiled against this one variable array and share one caches
            // dictionary, so binding data into _dataVaribles feeds every norm at once.
            _dataVaribles = CoreClient.Current.NormManager.NewBasicNormVariables();
            var caches = new Dictionary<int, NumberFunction>();
            _functions = new NumberFunction[Norms.Count];
            for ( int i = 0; i < Norms.Count; i++ )
                _functions[i] = NumberFunction.CreateFunction( CoreClient.Current.NormManager.GetActualExpression( Norms[i] ), _dataVaribles, null, caches );
        }

        private int[] GetNormValue( LotteryData data )
        {
            if ( _functions == null )
                Init();
            // Binds only the positions used by the current play type; the draw must have an entry
            // at each of those indexes.
            var indexs = CoreClient.Current.LotteryManager.CurrentPlayType.NumberIndexs;
            for ( int i = 0; i < indexs.Count; i++ )
                _dataVaribles[indexs[i]].Data = data.Data[indexs[i]];

            var values = new int[Norms.Count];
            for ( int i = 0; i < _functions.Length; i++ )
            {
                var v = _functions[i].GetData();
                // A NaN result falls back to the norm's MinValue before being truncated to int.
                if ( float.IsNaN( v ) )
                    v = Norms[i].MinValue;
                values[i] = (int)v;
            }
            // Resetting every function and clearing the bound variables afterwards returns the
            // shared state to empty before the next draw is bound.
            foreach ( var function in this._functions )
            {
                function.ResetData();
            }
            for ( int i = 0; i < indexs.Count; i++ )
                _dataVaribles[indexs[i]].Data = null;

            return values;
        }
    }
}
