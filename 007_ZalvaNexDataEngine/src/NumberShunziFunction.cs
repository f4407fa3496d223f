/*
 * Counts ascending steps of exactly one between neighbouring arguments, taken in argument order.
 */
namespace ZalvaNex.DataEngine
{
    class NumberShunziFunction :NumberFunction
    {
        NumberFunction[] _functions = null;
        public NumberShunziFunction() { }
        protected NumberShunziFunction(NumberFunction[] args)
        {
            _functions = args;
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if (args.Length < 2)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberShunziFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            // lastValue is null only while reading the first argument, which has no predecessor.
            float? lastValue = null;
            int count = 0;
            foreach (NumberFunction f in _functions)
            {
                float i = f.GetData();
                if (lastValue != null)
                {
                    // Uses exact float equality. For example, 1, 2, 3, 5 gives 2 (2−1 and 3−2),
                    // while 3 to 5 differs by 2 and is not counted; order matters, so 3, 2, 1
                    // gives 0.
                    if ((i - lastValue.Value) == 1) count++;
                }
                lastValue = i;
            }
            return count;
        }
        public override string Name
        {
            get { return "顺子"; }
        }
        protected override void InnerResteData()
        {
            foreach (NumberFunction f in _functions) f.ResetData();
        }
    }
}
