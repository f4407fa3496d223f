/*
 * Returns 1 when the truncated absolute value of its argument has a divisor between 2 and itself
 * minus one, and 0 otherwise.
 */
using System;

namespace ZalvaNex.DataEngine
{
    public class NumberZhiHeFunction : NumberFunction
    {
        NumberFunction _function = null;
        public NumberZhiHeFunction() { }
        protected NumberZhiHeFunction(NumberFunction[] functions)
        {
            _function = functions[0];
        }

        public override string Name
        {
            get { return "质合"; }
        }

        protected override float ComputeData()
        {
            float data = _function.GetData();
            // NaN and zero are both reported as 1 before any division.
            if (float.IsNaN(data)) return 1;
            if (data == 0) return 1;
            int value = (int)Math.Abs(data);
            // Trial division from 2: 9 gives 1 (divisible by 3) and 7 gives 0. Both 1 and 2 give 0
            // because the loop finds no divisor, and -4.6 truncates to 4 and gives 1.
            for (int i = 2; i < value; i++)
            {
                if (value % i == 0) return 1;
            }
            return 0;
        }

        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if (args.Length != 1)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            return new NumberZhiHeFunction(args);
        }

        protected override void InnerResteData()
        {
            _function.ResetData();
        }
    }
}
