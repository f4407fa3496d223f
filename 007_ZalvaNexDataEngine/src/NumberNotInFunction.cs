/*
 * Returns 0 when the first argument equals any later argument, and 1 when it matches none.
 */
namespace ZalvaNex.DataEngine
{
    class NumberNotInFunction :NumberFunction
    {
        NumberFunction[] _functions = null;
        public NumberNotInFunction() { }
        protected NumberNotInFunction(NumberFunction[] args)
        {
            _functions = args;
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if (args.Length < 2)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberNotInFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            // Example: 4, 1, 2, 3 gives 1 and 2, 1, 2 gives 0.
            float firstData = _functions[0].GetData();
            for (int i = 1; i < _functions.Length; i++)
            {
                // The first match ends the loop without evaluating later arguments. A NaN first
                // argument matches nothing, giving 1.
                if (firstData == _functions[i].GetData()) return 0;
            }
            return 1;
        }
        public override string Name
        {
            get { return "不在"; }
        }
        protected override void InnerResteData()
        {
            foreach (NumberFunction f in _functions) f.ResetData();
        }
    }
}
