/*
 * Orders plans for display. The first key is the group, where groups listed in
 * LotteryNormManager.GroupIndex come first, ordered by that index, and unlisted groups follow by
 * string comparison. Within one group, plans are ordered by DSType, then Index, then Name. A
 * shared instance is exposed through Default.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZalvaNex.CP.App
{
    public class PlanComparer : IComparer<IDataPlan>
    {
        private static PlanComparer _default = new PlanComparer();

        public static PlanComparer Default
        {
            get
            {
                return PlanComparer._default;
            }
        }

        public PlanComparer()
        {
        }

        public int Compare(IDataPlan x, IDataPlan y)
        {
            if (x.Group != y.Group)
            {
                int num = -1;
                int num2 = -1;
                bool flag = LotteryNormManager.GroupIndex.TryGetValue(x.Group, out num);
                bool flag2 = LotteryNormManager.GroupIndex.TryGetValue(y.Group, out num2);
                // Example: with GroupIndex mapping G1 to 0 and G2 to 1, G1 sorts before G2, and
                // both sort before any unlisted group.
                if (flag)
                {
                    if (flag2)
                    {
                        if (num >= num2)
                        {
                            return 1;
                        }
                        return -1;
                    }
                    return -1;
                }
                if (flag2)
                {
                    return 1;
                }
                // Ordering between two unlisted groups is plain string order.
                return string.Compare(x.Group, y.Group);
            }
            else
            {
                if (x.DSType < y.DSType)
                {
                    return -1;
                }
                if (x.DSType > y.DSType)
                {
                    return 1;
                }
                if (x.Index < y.Index)
                {
                    return -1;
                }
                if (x.Index > y.Index)
                {
                    return 1;
                }
                return string.Compare(x.Name, y.Name);
            }
        }
    }
}
