/*
 * Multiplies two or more arguments left to right, starting from the first argument rather than
 * from 1.
 */
namespace ZalvaNex.DataEngine
{
    class NumberMultiplicationFunction :NumberFunction
    {
        NumberFunction[] _functions = null;
        public NumberMultiplicationFunction() { }
        protected NumberMultiplicationFunction(NumberFunction[] args)
        {
            _functions = args;
        }
        /// <summary>
        /// Fewer than two arguments raise DataEngineException; otherwise the array is wrapped in a
        /// new node.
        /// </summary>
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if (args.Length < 2)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberMultiplicationFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            // Example: 2, 3, 4 gives 2 × 3 × 4 = 24. Every argument is evaluated, and a NaN
            // argument makes the product NaN.
            float result = _functions[0].GetData();
            for (int i = 1; i < _functions.Length; i++)
            {
                result *= _functions[i].GetData();
            }
            return result;
        }
        public override string Name
        {
            get { return "相乘"; }
        }
        protected override void InnerResteData()
        {
            foreach (NumberFunction f in _functions) f.ResetData();
        }
    }
}
