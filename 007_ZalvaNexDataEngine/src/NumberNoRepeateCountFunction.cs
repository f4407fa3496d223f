/*
 * Counts how many distinct values appear among two or more arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalvaNex.DataEngine
{
    class NumberNoRepeateCountFunction :NumberFunction
    {
        NumberFunction[] _functions = null;
        public NumberNoRepeateCountFunction() { }
        protected NumberNoRepeateCountFunction(NumberFunction[] args)
        {
            _functions = args;
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if (args.Length < 2)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberNoRepeateCountFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            // The list keeps only the first occurrence of each value, so 1, 2, 2, 3 gives 3.
            // Lookup is linear per argument, so cost grows with the square of the argument count.
            List<float> list = new List<float>();
            foreach (NumberFunction f in _functions)
            {
                float data = f.GetData();
                // List.Contains compares with float.Equals, under which NaN equals NaN, so several
                // NaN arguments count once.
                if(!list.Contains(data)) list.Add(data);
            }
            return list.Count;
        }
        public override string Name
        {
            get { return "不同数"; }
        }
        protected override void InnerResteData()
        {
            foreach (NumberFunction f in _functions) f.ResetData();
        }
    }
}
