/*
 * Returns 1 when the first argument is greater than or equal to every later argument, otherwise 0.
 */
namespace ZalvaNex.DataEngine
{
    class NumberGreaterEqualFunction :NumberFunction
    {
        NumberFunction[] _functions = null;
        public NumberGreaterEqualFunction() { }
        protected NumberGreaterEqualFunction(NumberFunction[] args)
        {
            _functions = args;
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if (args.Length < 2)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberGreaterEqualFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            // Example: 5, 3, 5 gives 1 and 5, 6 gives 0.
            float firstData = _functions[0].GetData();
            for (int i = 1; i < _functions.Length; i++)
            {
                // Only a true first < other test gives 0. Comparisons with NaN are false, so a NaN
                // on either side never triggers the 0.
                if (firstData < _functions[i].GetData()) return 0;
            }
            return 1;
        }
        public override string Name
        {
            get { return "大等于"; }
        }
        protected override void InnerResteData()
        {
            foreach (NumberFunction f in _functions) f.ResetData();
        }
    }
}
