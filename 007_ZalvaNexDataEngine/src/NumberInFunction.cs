/*
 * Membership test: returns 1 when the first argument equals any later argument, otherwise 0.
 */
namespace ZalvaNex.DataEngine
{
    class NumberInFunction :NumberFunction
    {
        NumberFunction[] _functions = null;
        public NumberInFunction() { }
        protected NumberInFunction(NumberFunction[] args)
        {
            _functions = args;
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if (args.Length < 2)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberInFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            // Example: 3, 1, 2, 3 gives 1 and 4, 1, 2 gives 0.
            float firstData = _functions[0].GetData();
            for (int i = 1; i < _functions.Length; i++)
            {
                // Returns at the first match, so later arguments are not evaluated. A NaN first
                // argument matches nothing and gives 0.
                if (firstData == _functions[i].GetData()) return 1;
            }
            return 0;
        }
        public override string Name
        {
            get { return "在"; }
        }
        protected override void InnerResteData()
        {
            foreach (NumberFunction f in _functions) f.ResetData();
        }
    }
}
