/*
 * Leaf node that reads a variable's currently bound DataVector at a fixed x and y offset, through
 * the two-index indexer that gives NaN where a link is missing.
 */
namespace ZalvaNex.DataEngine
{
    class NumberVariableFunction : NumberFunction
    {
        DataVariable _varible = null;
        int _xIndex = 0;
        int _yIndex = 0;
        public NumberVariableFunction(DataVariable varible, int xIndex, int yIndex)
        {
            _varible = varible;
            _xIndex = xIndex;
            _yIndex = yIndex;
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            throw new DataEngineException("数值变量函数不支持此方法！");
        }
        protected override float ComputeData()
        {
            // Data must be bound before evaluation. MultNumberFunctionHelper.GetData assigns it
            // per row, and a null Data throws NullReferenceException.
            return _varible.Data[_xIndex, _yIndex];
        }

        public override string Name
        {
            get { return "数值变量"; }
        }
        protected override void InnerResteData()
        {
        }
    }
}
