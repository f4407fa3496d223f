using System;

namespace ZalvaNex.DataEngine
{
    /// <summary>
    /// Sums the digits of the truncated value's decimal text. For example, 12 gives 1 + 2 = 3.
    /// </summary>
    class NumberHSFunction : NumberFunction
    {
        NumberFunction _function = null;
        public NumberHSFunction()
        {
        }
        protected NumberHSFunction(NumberFunction[] args)
        {
            _function = args[0];
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if (args.Length != 1)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberHSFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            // The value is truncated to int first. The minus sign of a negative value is skipped.
            int data = (int)_function.GetData();
            string count = data.ToString();
            int unicodeValue = 0;
            foreach (char c in count)
            {
                if (char.IsDigit(c)) unicodeValue += c - '0';
            }
            return unicodeValue;
        }
        public override string Name
        {
            get { return "合数"; }
        }
        protected override void InnerResteData()
        {
            _function.ResetData();
        }
    }
}
