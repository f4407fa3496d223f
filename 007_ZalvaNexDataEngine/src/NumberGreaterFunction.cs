/*
 * Returns 1 when the first argument is strictly greater than every later argument, otherwise 0.
 */
namespace ZalvaNex.DataEngine
{
    class NumberGreaterFunction :NumberFunction
    {
        NumberFunction[] _functions = null;
        public NumberGreaterFunction() { }
        protected NumberGreaterFunction(NumberFunction[] args)
        {
            _functions = args;
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if (args.Length < 2)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberGreaterFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            // Example: 5, 3, 4 gives 1, but 5, 5 gives 0 because equal values fail the strict
            // test.
            float firstData = _functions[0].GetData();
            for (int i = 1; i < _functions.Length; i++)
            {
                // Comparisons with NaN are false, so NaN never produces a 0 here and can let the
                // result be 1.
                if (firstData <= _functions[i].GetData()) return 0;
            }
            return 1;
        }
        public override string Name
        {
            get { return "大于"; }
        }
        protected override void InnerResteData()
        {
            foreach (NumberFunction f in _functions) f.ResetData();
        }
    }
}
