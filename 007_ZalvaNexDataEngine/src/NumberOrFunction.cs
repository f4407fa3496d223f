/*
 * Logical disjunction over two or more arguments, treating a value as true only when it is greater
 * than zero.
 */
namespace ZalvaNex.DataEngine
{
    class NumberOrFunction :NumberFunction 
    {
        NumberFunction[] _functions = null;
        public NumberOrFunction() { }
        protected NumberOrFunction(NumberFunction[] args)
        {
            _functions = args;
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if (args.Length < 2)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberOrFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            for (int i = 0; i < _functions.Length; i++)
            {
                // Returns 1 at the first positive argument without evaluating the rest. Zero,
                // negative and NaN arguments all count as false, so 0, -1 gives 0.
                if (_functions[i].GetData() > 0) return 1;
            }
            return 0;
        }
        public override string Name
        {
            get { return "或"; }
        }
        protected override void InnerResteData()
        {
            foreach (NumberFunction f in _functions) f.ResetData();
        }
    }
}
