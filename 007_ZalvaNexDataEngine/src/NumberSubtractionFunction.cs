/*
 * Subtracts each later argument from the first in turn, left to right.
 */
namespace ZalvaNex.DataEngine
{
    class NumberSubtractionFunction :NumberFunction
    {
        NumberFunction[] _functions = null;
        public NumberSubtractionFunction() { }
        protected NumberSubtractionFunction(NumberFunction[] args)
        {
            _functions = args;
        }
        /// <summary>
        /// Fewer than two arguments raise DataEngineException.
        /// </summary>
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if (args.Length < 2)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberSubtractionFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            // Starting from the first argument rather than zero matters: 10, 3, 2 gives 10 − 3 − 2
            // = 5.
            float result = _functions[0].GetData();
            for (int i = 1; i < _functions.Length; i++)
            {
                // A NaN argument makes the result NaN, and later arguments are still evaluated.
                result -= _functions[i].GetData();
            }
            return result;
        }
        public override string Name
        {
            get { return "相减"; }
        }
        protected override void InnerResteData()
        {
            foreach (NumberFunction f in _functions) f.ResetData();
        }
    }
}
