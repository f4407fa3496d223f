/*
 * Evaluates several parsed expressions over a list of rows, where each row supplies one DataVector
 * per variable. The constructor builds one function tree per expression. For each row, GetData
 * binds the variables to that row's vectors by position, evaluates every tree, records the
 * results, and resets the trees before the next row. The DataVariable objects are shared with the
 * trees, which read them during evaluation.
 */
using System.Collections.Generic;

namespace ZalvaNex.DataEngine
{
    /// <summary>
    /// 一个简单的多函数封装器，可同时计算多个函数项。
    /// </summary>
    public class MultNumberFunctionHelper
    {
        NumberFunction[] _dataEngineFunctions = null;
        IEnumerable<DataVariable> _variables = null;

        /// <summary>
        /// 构建一个新的 MultNumberFunctionHelper 实例。
        /// </summary>
        /// <param name="expressions">包含数值表达式的数组。</param>
        /// <param name="variables">包含变量的数组。</param>
        /// <param name="dataSource">提供的数据集合。</param>
        /// <param name="existingNorms">现有式运算过程中所打的标记。该项可为null。</param>
        public MultNumberFunctionHelper(string[] expressions, DataVariable[] variables, List<DataVector[]> dataSource, Dictionary<string, string> existingNorms = null)
        {
            this.DataSource = dataSource;
            _variables = variables;
            // CreateDataEngineFunctions is virtual and runs inside this constructor, so an
            // override executes before any derived constructor body.
            _dataEngineFunctions = CreateDataEngineFunctions(expressions, variables, existingNorms);
        }
        protected virtual NumberFunction[] CreateDataEngineFunctions(string[] expressions, DataVariable[] variables, Dictionary<string, string> existingNorms)
        {
            // One cache dictionary is passed to every CreateFunction call, so all expressions
            // share it.
            Dictionary<string, NumberFunction> cache = new Dictionary<string, NumberFunction>();
            NumberFunction[] functions = new NumberFunction[expressions.Length];
            for (int i = 0; i < expressions.Length; i++)
            {
                functions[i] = NumberFunction.CreateFunction(expressions[i], variables, existingNorms, cache);
            }
            return functions;
        }

        /// <summary>
        /// 执行计算。
        /// </summary>
        /// <returns>返回计算得到的值</returns>
        public List<float[]> GetData()
        {
            int count = DataSource.Count;
            List<float[]> result = new List<float[]>(count);
            foreach (var dataVector in DataSource)
            {
                float[] values = new float[_dataEngineFunctions.Length];
                int index = 0;
                // Variables are bound to row elements by position. A row shorter than the variable
                // list throws IndexOutOfRangeException, and extra elements are ignored.
                foreach (var v in _variables)
                {
                    v.Data = dataVector[index];
                    index++;
                }
                for (int i = 0; i < _dataEngineFunctions.Length; i++)
                {
                    values[i] = _dataEngineFunctions[i].GetData();
                }
                result.Add(values);
                // Every tree is reset here, after the row's values are stored, so it is ready for
                // the next row's bindings.
                foreach (var f in _dataEngineFunctions)
                {
                    f.ResetData();
                }
            }
            // Clears the bindings after all rows; with an empty DataSource the result is an empty
            // list.
            foreach (var v in _variables) { v.Data = null; }
            return result;
        }

        /// <summary>
        /// 获取一个数组，其泛型为计算之后的元数据。
        /// </summary>
        /// <returns>返回一个字符串数组。</returns>
        public string[] GetActualMetadatas()
        {
            string[] result = new string[_dataEngineFunctions.Length];
            for (int i = 0; i < _dataEngineFunctions.Length; i++)
            {
                result[i] = _dataEngineFunctions[i].Metadata;
            }
            return result;
        }

        /// <summary>
        /// 执行运算的数据集合。
        /// </summary>
        public List<DataVector[]> DataSource { get; set; }
    }
}
