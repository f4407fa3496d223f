/*
 * Wrapper node that returns another function's existing Data, and calls that function's GetData
 * only when its Data is NaN.
 */
using System;

namespace ZalvaNex.DataEngine
{
    class NumberMapFunction :NumberFunction
    {
        NumberFunction _function = null;
        public NumberMapFunction(NumberFunction arg)
        {
            _function = arg;
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            throw new Exception("映射函数不支持此方法调用");
        }
        protected override float ComputeData()
        {
            if (float.IsNaN(_function.Data)) return _function.GetData();
            return _function.Data; 
        }

        public override string Name
        {
            get { return "映射"; }
        }
        /// <summary>
        /// Reset is empty, so the wrapped function is not reset through this node.
        /// </summary>
        protected override void InnerResteData()
        { 
        }
    }
}
