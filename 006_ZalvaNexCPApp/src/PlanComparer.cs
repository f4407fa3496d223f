/*
 * Orders plans by group, then by DSType, then by Index, and exposes one shared instance through
 * Default.
 */
namespace ZalvaNex.CP.App {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class PlanComparer : IComparer<IDataPlan> {
        private static PlanComparer _default = new PlanComparer();
        public static PlanComparer Default {
            get { return _default; }
        }
        public int Compare(IDataPlan x, IDataPlan y) {
            if ((x as IDataPlan).Group != (y as IDataPlan).Group) {
                int indexX = -1;
                int indexY = -1;
                // Groups listed in CoreNormManager.GroupIndex come first, in index order. Unlisted
                // groups follow them, ordered by String.Compare on their names.
                bool isX = CoreNormManager.GroupIndex.TryGetValue(x.Group,out indexX);
                bool isY = CoreNormManager.GroupIndex.TryGetValue(y.Group, out indexY);
                if (isX & isY) {
                    if (indexX < indexY) {
                        return -1;
                    } else {
                        return 1;
                    }
                } else if (isX) {
                    return -1;
                } else if (isY) {
                    return 1;
                }
                return String.Compare(x.Group, y.Group);
            }
            // Within one group, lower DSType values sort first, and ties are broken by lower
            // Index.
            if ((x as IDataPlan).DSType < (y as IDataPlan).DSType) {
                return -1;
            } else if ((x as IDataPlan).DSType > (y as IDataPlan).DSType) { return 1; }
            if (x.Index < y.Index) {
                return -1;
            } else if (x.Index > y.Index) {
                return 1;
            } else {
                return 0;
            }
        }
    }
}
