/*
 * Logical negation that treats values greater than zero as true: returns 0 for a positive argument
 * and 1 otherwise.
 */
namespace ZalvaNex.DataEngine
{
    class NumberNotFunction :NumberFunction
    {
        NumberFunction _function = null;
        public NumberNotFunction()
        { 
        }
        protected NumberNotFunction(NumberFunction[] args)
        {
            _function = args[0];
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            // Exactly one argument is required.
            if(args.Length != 1)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberNotFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            // Zero, negatives and NaN all give 1, since NaN > 0 is false; 0.5 gives 0.
            return _function.GetData() > 0 ? 0 : 1;
        }
        public override string Name
        {
            get { return "不"; }
        }
        protected override void InnerResteData()
        {
            _function.ResetData();
        }
    }
}
