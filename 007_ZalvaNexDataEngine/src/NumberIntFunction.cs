/*
 * Unary node that truncates its argument toward zero by casting to int and back to float.
 */
namespace ZalvaNex.DataEngine
{
    class NumberIntFunction : NumberFunction
    {
        NumberFunction _function = null;
        public NumberIntFunction()
        { 
        }
        protected NumberIntFunction(NumberFunction[] args)
        {
            _function = args[0];
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            // Exactly one argument is accepted; other counts raise DataEngineException.
            if(args.Length != 1)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberIntFunction(args);
            return f;
        }
        protected override float ComputeData()
        {
            var value = _function.GetData();
            // NaN is passed through before the cast; otherwise 2.7 gives 2 and -2.7 gives -2.
            if (float.IsNaN(value)) return value;
            return (int)(value);
        }
        public override string Name
        {
            get { return "取整"; }
        }
        protected override void InnerResteData()
        {
            _function.ResetData();
        }
    }
}
