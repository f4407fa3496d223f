/*
 * Evaluates one parsed expression over a table of rows. The constructor parses the expression
 * once, and GetData binds each row's vectors to the variables by position, evaluates the
 * expression, and resets it before moving to the next row. After all rows, every variable's Data
 * is set back to null.
 */
using System;
using System.Collections.Generic;

namespace ZalvaNex.DataEngine
{
    /// <summary>
    /// 提供了数据引擎对外的最简洁和最强大的功能，只须注入DataVariable和数据源，就可以换取评估和计算数据，并取得结果。
    /// </summary>
    public class NumberFunctionHelper
    {
        //函数和引擎
        private NumberFunction _dataEngineFunction = null;
        //所有变量
        private IEnumerable<DataVariable> _variables = null;

        //数据数组,每个DataVector[]都是一个DataVariable按顺序装配而成
        private List<DataVector[]> _dataSource = null;

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="expression">解释为语句的表达式</param>
        /// <param name="variables">变量列表</param>
        /// <param name="dataSource">数据源</param>
        /// <param name="existingNorms">已有的归一化语句，如果为null则没有归一化处理</param>
        public NumberFunctionHelper(string expression, DataVariable[] variables, List<DataVector[]> dataSource, Dictionary<string, string> existingNorms = null)
        {
            if (dataSource == null)
                throw new ArgumentNullException("dataSource不能为null");
            _dataSource = dataSource;
            _variables = variables;
            // CreateDataEngineFunction is virtual and is called from this constructor, so an
            // override runs before a derived class's constructor body.
            _dataEngineFunction = CreateDataEngineFunction(expression, variables, existingNorms);
        }

        protected virtual NumberFunction CreateDataEngineFunction(string expression, DataVariable[] variables, Dictionary<string, string> existingNorms)
        {
            NumberFunction func = NumberFunction.CreateFunction(expression, variables, existingNorms);
            return func;
        }

        /// <summary>
        /// 计算数据并取得结果
        /// </summary>
        /// <returns>目标数据</returns>
        public List<float> GetData()
        {
            // One result per row, in row order.
            List<float> data = new List<float>(_dataSource.Count);
            foreach (DataVector[] velems in _dataSource)
            {
                int index = 0;
                foreach (DataVariable variable in _variables)
                {
                    // Each row must hold at least as many vectors as there are variables, in the
                    // same order as the variables array; a shorter row throws
                    // IndexOutOfRangeException.
                    variable.Data = velems[index];
                    index++;
                }
                data.Add(_dataEngineFunction.GetData());
                // Resets the root after each row so its stored Data goes back to NaN before the
                // next row is bound.
                _dataEngineFunction.ResetData();
            }
            foreach (DataVariable variable in _variables)
            {
                variable.Data = null;
            }
            return data;
        }

        /// <summary>
        /// 获取公式精简后的样子.<not simplify="true">都已经是精简过的了</not><para><not simplify="true">注意，如果计算公式需要大量归一化，则精简前的长度可能是精简后的几十倍</not></para>
        /// </summary>
        /// <returns>执行后的公式</returns>
        public string GetActualMetadata()
        {
            // Canonical form built by the parser, with norms expanded and bare variable names
            // written as name[0,0].
            return _dataEngineFunction.Metadata;
        }
    }
}
