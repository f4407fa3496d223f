/*
 * Returns 1 when the first argument is less than or equal to every later argument, otherwise 0.
 */
namespace ZalvaNex.DataEngine
{
    class NumberLessEqualFunction :NumberFunction
    {
        NumberFunction[] _functions = null;
        public NumberLessEqualFunction() { }
        protected NumberLessEqualFunction(NumberFunction[] args)
        {
            _functions = args;
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if (args.Length < 2)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberLessEqualFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            // Example: 3, 3, 5 gives 1 and 3, 2 gives 0.
            float firstData = _functions[0].GetData();
            for (int i = 1; i < _functions.Length; i++)
            {
                // Only a true first > other test gives 0. Comparisons with NaN are false, so NaN
                // does not force a 0.
                if (firstData > _functions[i].GetData()) return 0;
            }
            return 1;
        }
        public override string Name
        {
            get { return "小等于"; }
        }
        protected override void InnerResteData()
        {
            foreach (NumberFunction f in _functions) f.ResetData();
        }
    }
}
