/*
 * Returns the spread of two or more arguments: the largest minus the smallest.
 */
namespace ZalvaNex.DataEngine
{
    class NumberSpanFunction :NumberFunction
    {
        NumberFunction[] _functions = null;
        public NumberSpanFunction() { }
        protected NumberSpanFunction(NumberFunction[] args)
        {
            _functions = args;
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if (args.Length < 2)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberSpanFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            // The extremes start at opposite ends of the float range, so the first real argument
            // sets both; 3, 7, 5 gives 7 − 3 = 4.
            float min = float.MaxValue;
            float max = float.MinValue;
            foreach (NumberFunction f in _functions)
            {
                float data = f.GetData();
                // NaN fails both comparisons and is skipped. If every argument is NaN, the result
                // is float.MinValue − float.MaxValue, which overflows to negative infinity.
                max = data > max ? data : max;
                min = data < min ? data : min;
            }
            return max - min;
        }
        public override string Name
        {
            get { return "跨度"; }
        }
        protected override void InnerResteData()
        {
            foreach (NumberFunction f in _functions) f.ResetData();
        }
    }
}
