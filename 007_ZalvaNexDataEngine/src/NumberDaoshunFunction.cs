/*
 * Counts descending steps of exactly one between neighbouring arguments, taken in argument order.
 */
namespace ZalvaNex.DataEngine
{
    class NumberDaoshunFunction :NumberFunction
    {
        NumberFunction[] _functions = null;
        public NumberDaoshunFunction() { }
        protected NumberDaoshunFunction(NumberFunction[] args)
        {
            _functions = args;
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if (args.Length < 2)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberDaoshunFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            // lastValue is null only for the first argument, which has no predecessor to compare.
            float? lastValue = null;
            int count = 0;
            foreach (NumberFunction f in _functions)
            {
                float i = f.GetData();
                if (lastValue != null)
                {
                    // Uses exact float equality. For example, 5, 4, 3, 7 gives 2 (5−4 and 4−3);
                    // the final 7 is not counted because 3−7 is −4.
                    if ((lastValue.Value - i) == 1) count++;
                }
                lastValue = i;
            }
            return count;
        }
        public override string Name
        {
            get { return "倒顺"; }
        }
        protected override void InnerResteData()
        {
            foreach (NumberFunction f in _functions) f.ResetData();
        }
    }
}
