/*
 * Names a play type and the positions of the draw numbers it uses; the constructor copies the
 * given indexes into a new list, so later changes to the source sequence do not reach it.
 */
using System.Collections.Generic;

namespace ZalvaNex.CP.App
{
    public class LotteryPlayType
    {
        public LotteryPlayType(string typeName, IEnumerable<int> numberIndexs)
        {
            this.TypeName = typeName;
            this.NumberIndexs = new List<int>(numberIndexs);
        }

        public string TypeName { get; private set; }

        public List<int> NumberIndexs { get; private set; }

        public override string ToString()
        {
            return TypeName;
        }
    }
}
