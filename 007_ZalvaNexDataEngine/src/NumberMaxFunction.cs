/*
 * Returns the largest of two or more arguments.
 */
namespace ZalvaNex.DataEngine
{
    class NumberMaxFunction :NumberFunction
    {
        NumberFunction[] _functions = null;
        public NumberMaxFunction() { }
        protected NumberMaxFunction(NumberFunction[] args)
        {
            _functions = args;
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if (args.Length < 2)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberMaxFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            // Starts at float.MinValue, the most negative finite float, so any real argument
            // replaces it; 3, 9, 4 gives 9.
            float max = float.MinValue;
            foreach (NumberFunction f in _functions)
            {
                float data = f.GetData();
                // A NaN argument fails the > test and is skipped; if every argument is NaN, the
                // result stays float.MinValue.
                max = data > max ? data : max;
            }
            return max;
        }
        public override string Name
        {
            get { return "最大值"; }
        }
        protected override void InnerResteData()
        {
            foreach (NumberFunction f in _functions) f.ResetData();
        }
    }
}
