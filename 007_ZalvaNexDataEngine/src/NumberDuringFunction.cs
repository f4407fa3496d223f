/*
 * Range test with exactly three arguments: value, lower bound and upper bound.
 */
namespace ZalvaNex.DataEngine
{
    class NumberDuringFunction : NumberFunction
    {
        NumberFunction[] _functions = null;
        public NumberDuringFunction() { }
        protected NumberDuringFunction(NumberFunction[] args)
        {
            _functions = args;
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            // Any count other than three is rejected, since ComputeData reads indexes 0 to 2.
            if (args.Length != 3)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberDuringFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            float n = _functions[0].GetData();
            float temp1 = _functions[1].GetData();
            float temp2 = _functions[2].GetData();
            // Both bounds are inclusive, so 5 in [1, 5] gives 1. A NaN in any position makes a
            // comparison false and gives 0.
            return n >= temp1 && n <= temp2 ? 1 : 0;
        }
        public override string Name
        {
            get { return "范围"; }
        }
        protected override void InnerResteData()
        {
            foreach (NumberFunction f in _functions) f.ResetData();
        }
    }
}
