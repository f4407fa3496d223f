/*
 * Returns 1 when every later argument equals the first, otherwise 0.
 */
namespace ZalvaNex.DataEngine
{
    class NumberEqualFunction :NumberFunction
    {
        NumberFunction[] _functions = null;
        public NumberEqualFunction() { }
        protected NumberEqualFunction(NumberFunction[] args)
        {
            _functions = args;
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if (args.Length < 2)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberEqualFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            // Every comparison is against the first argument; for example, 2, 2, 2 gives 1 and 2,
            // 2, 3 gives 0.
            float firstData = _functions[0].GetData();
            for (int i = 1; i < _functions.Length; i++)
            {
                // Stops at the first mismatch. Since NaN never compares equal, a NaN anywhere
                // gives 0.
                if (firstData != _functions[i].GetData()) return 0;
            }
            return 1;
        }
        public override string Name
        {
            get { return "等于"; }
        }
        protected override void InnerResteData()
        {
            foreach (NumberFunction f in _functions) f.ResetData();
        }
    }
}
