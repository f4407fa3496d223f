/*
 * Leaf node that returns the float it was constructed with. It is built directly from a value, so
 * NewInstance throws and reset has nothing to do.
 */
namespace ZalvaNex.DataEngine
{
    class NumberConstFunction :NumberFunction
    {
        float _numberData = 0;
        public NumberConstFunction(float data)
        {
            _numberData = data;
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            throw new DataEngineException("数值函数不支持此方法！");
        }
        protected override float ComputeData()
        {
            return _numberData;
        }

        public override string Name
        {
            get { return "数值"; }
        }
        protected override void InnerResteData()
        {
        }
    }
}
