/*
 * Returns the smallest of two or more arguments.
 */
namespace ZalvaNex.DataEngine
{
    class NumberMinFunction :NumberFunction
    {
        NumberFunction[] _functions = null;
        public NumberMinFunction() { }
        protected NumberMinFunction(NumberFunction[] args)
        {
            _functions = args;
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if (args.Length < 2)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberMinFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            // Starts at float.MaxValue so any real argument replaces it; 3, 9, 1 gives 1.
            float min = float.MaxValue;
            foreach (NumberFunction f in _functions)
            {
                float data = f.GetData();
                // A NaN argument fails the < test and is skipped; if every argument is NaN, the
                // result stays float.MaxValue.
                min = data < min ? data : min;
            }
            return min;
        }
        public override string Name
        {
            get { return "最小值"; }
        }
        protected override void InnerResteData()
        {
            foreach (NumberFunction f in _functions) f.ResetData();
        }
    }
}
