/*
 * Counts pairs of consecutive integers among the arguments, after truncating each to int and
 * dropping duplicates.
 */
using System;
using System.Collections.Generic;

namespace ZalvaNex.DataEngine
{
    class NumberLianhaoFunction : NumberFunction
    {
        NumberFunction[] _functions = null;
        public NumberLianhaoFunction() { }
        protected NumberLianhaoFunction(NumberFunction[] args)
        {
            _functions = args;
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if (args.Length < 2)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberLianhaoFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            // SortedSet both removes duplicates and sorts ascending, so argument order does not
            // affect the result.
            SortedSet<int> values = new SortedSet<int>();
            foreach (NumberFunction f in _functions)
            {
                values.Add((int)f.GetData());
            }
            int? lastValue = null;
            int count = 0;
            // Each ascending neighbour pair that differs by one adds 1. For example, 3, 1, 2, 2, 5
            // becomes {1, 2, 3, 5}, and the pairs 1-2 and 2-3 give 2.
            foreach (int i in values)
            {
                if (lastValue != null)
                {
                    if (Math.Abs(i - lastValue.Value) == 1) count++;
                }
                lastValue = i;
            }
            return count;
        }
        public override string Name
        {
            get { return "连号"; }
        }
        protected override void InnerResteData()
        {
            foreach (NumberFunction f in _functions) f.ResetData();
        }
    }
}
