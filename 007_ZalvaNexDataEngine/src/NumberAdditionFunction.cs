/*
 * Function node summing two or more arguments in order; any NaN argument makes the sum NaN.
 */
namespace ZalvaNex.DataEngine
{
    class NumberAdditionFunction : NumberFunction
    {
        NumberFunction[] _functions = null;
        public NumberAdditionFunction() 
        {
        }
        protected NumberAdditionFunction(NumberFunction[] args)
        {
            _functions = args;
        }
        /// <summary>
        /// Rejects fewer than two arguments with DataEngineException, otherwise wraps the array in
        /// a new node.
        /// </summary>
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if (args.Length < 2)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberAdditionFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            // The sum starts at zero, so 1, 2, 3 gives 0 + 1 + 2 + 3 = 6.
            float result = 0;
            foreach (NumberFunction f in _functions)
            {
                result += f.GetData();
            }
            return result;
        }
        public override string Name
        {
            get { return "相加"; }
        }
        /// <summary>
        /// Resets every argument.
        /// </summary>
        protected override void InnerResteData()
        {
            foreach (NumberFunction f in _functions) f.ResetData();
        }
    }
}
