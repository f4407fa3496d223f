/*
 * Rounds its single argument to the nearest whole number, with halves going up toward positive
 * infinity.
 */
using System;

namespace ZalvaNex.DataEngine
{
    class NumberRoundFunction : NumberFunction
    {
        NumberFunction _function = null;
        public NumberRoundFunction()
        { 
        }
        protected NumberRoundFunction(NumberFunction[] args)
        {
            _function = args[0];
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if(args.Length != 1)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberRoundFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            var dight = _function.GetData();
            // NaN passes through unchanged.
            if (float.IsNaN(dight)) return dight;
            // Takes the floor, then compares with floor + 0.5: 2.4 gives 2 and 2.5 gives 3. For
            // -2.5 the floor is -3, and -2.5 is not below -2.5, so Ceiling returns -2.
            float result = (float)Math.Floor(dight);
            if (dight < (result + 0.5)) return result;
            return (float)Math.Ceiling(dight);
        }
        public override string Name
        {
            get { return "舍入"; }
        }
        protected override void InnerResteData()
        {
            _function.ResetData();
        }
    }
}
