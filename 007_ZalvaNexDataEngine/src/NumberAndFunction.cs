/*
 * Logical conjunction over two or more arguments, treating a value as true only when it is greater
 * than zero.
 */
namespace ZalvaNex.DataEngine
{
    class NumberAndFunction :NumberFunction
    {
        NumberFunction[] _functions = null;
        public NumberAndFunction() { }
        protected NumberAndFunction(NumberFunction[] args)
        {
            _functions = args;
        }
        protected override NumberFunction NewInstance(NumberFunction[] args)
        {
            if (args.Length < 2)
            {
                throw new DataEngineException(this.Name + " 参数错误");
            }
            NumberFunction f = new NumberAndFunction(args);
            return f;
        }
        /// <summary>
        /// Returns 0 at the first NaN or non-positive argument without calling GetData on later
        /// ones, otherwise 1. For example, 2, 0.5 gives 1 and 2, -1 gives 0.
        /// </summary>
        protected override float ComputeData()
        {
            for (int i = 0; i < _functions.Length; i++)
            {
                var dight = _functions[i].GetData();
                if (float.IsNaN(dight) || dight <= 0) return 0;
            }
            return 1;
        }
        public override string Name
        {
            get { return "并"; }
        }
        protected override void InnerResteData()
        {
            foreach (NumberFunction f in _functions) f.ResetData();
        }
    }
}
