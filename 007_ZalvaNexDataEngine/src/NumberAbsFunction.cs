/*
 * Unary function node returning the absolute value of its single argument; NaN stays NaN.
 */
using System;

namespace ZalvaNex.DataEngine
{
    class NumberAbsFunction : NumberFunction
    {
        NumberFunction _function = null;
        public NumberAbsFunction()
        { 
        }
        protected NumberAbsFunction(NumberFunction[] args)
        {
            _function = args[0];
        }
        /// <summary>
        /// Called on an existing instance to build a new node; any argument count other than one
        /// raises DataEngineException.
        /// </summary>
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if(args.Length != 1)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberAbsFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            return Math.Abs(_function.GetData());
        }
        public override string Name
        {
            get { return "绝对值"; }
        }
        /// <summary>
        /// Forwards the reset to the wrapped argument.
        /// </summary>
        protected override void InnerResteData()
        {
            _function.ResetData();
        }
    }
}
