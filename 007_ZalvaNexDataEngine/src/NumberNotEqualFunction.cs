/*
 * Returns 1 when the first argument differs from every later argument, otherwise 0.
 */
namespace ZalvaNex.DataEngine
{
    class NumberNotEqualFunction : NumberFunction
    {
        NumberFunction[] _functions = null;
        public NumberNotEqualFunction() { }
        protected NumberNotEqualFunction(NumberFunction[] args)
        {
            _functions = args;
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if (args.Length < 2)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberNotEqualFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            // Only the first argument is compared. For example, 1, 2, 2 gives 1 because the
            // repeated 2s are never compared with each other.
            float firstData = _functions[0].GetData();
            for (int i = 1; i < _functions.Length; i++)
            {
                // Any match returns 0 at once. NaN never compares equal, so a NaN argument cannot
                // cause the 0.
                if (firstData == _functions[i].GetData()) return 0;
            }
            return 1;
        }
        public override string Name
        {
            get { return "不等于"; }
        }
        protected override void InnerResteData()
        {
            foreach (NumberFunction f in _functions) f.ResetData();
        }
    }
}
