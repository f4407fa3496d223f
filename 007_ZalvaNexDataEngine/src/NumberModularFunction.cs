/*
 * Takes the remainder of the first argument by each later one in turn, left to right.
 */
namespace ZalvaNex.DataEngine
{
    public class NumberModularFunction :NumberFunction
    {
        NumberFunction[] _functions = null;
        public NumberModularFunction() { }
        protected NumberModularFunction(NumberFunction[] args)
        {
            _functions = args;
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if (args.Length < 2)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberModularFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            // Example: 17, 5, 3 gives 17 % 5 = 2, then 2 % 3 = 2. The C# float remainder keeps the
            // dividend's sign, so -7, 3 gives -1.
            float result = _functions[0].GetData();
            for (int i = 1; i < _functions.Length; i++)
            {
                float temp = _functions[i].GetData();
                // A zero divisor yields NaN immediately and skips the remaining arguments.
                if (temp == 0) return float.NaN;
                result %= temp;
            }
            return result;
        }
        public override string Name
        {
            get { return "取模"; }
        }
        protected override void InnerResteData()
        {
            foreach (NumberFunction f in _functions) f.ResetData();
        }
    }
}
