/*
 * Divides the first argument by each later one in turn, left to right.
 */
namespace ZalvaNex.DataEngine
{
    class NumberDivisionFunction :NumberFunction
    {
        NumberFunction[] _functions = null;
        public NumberDivisionFunction() { }
        protected NumberDivisionFunction(NumberFunction[] args)
        {
            _functions = args;
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if (args.Length < 2)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberDivisionFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            // Example: 20, 2, 5 gives 20 / 2 = 10, then 10 / 5 = 2.
            float result = _functions[0].GetData();
            for (int i = 1; i < _functions.Length; i++)
            {
                var data = _functions[i].GetData();
                // A zero divisor yields NaN at once, and later arguments are not evaluated for
                // that call.
                if (data == 0) return float.NaN;
                result /= data;
            }
            return result;
        }
        public override string Name
        {
            get { return "相除"; }
        }
        /// <summary>
        /// Resets every argument, including any skipped by the early return.
        /// </summary>
        protected override void InnerResteData()
        {
            foreach (NumberFunction f in _functions) f.ResetData();
        }
    }
}
