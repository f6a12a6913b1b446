using System.Collections.Generic;

namespace PRIRORA.FrontPanel.Data.TalkbackGroups {
    public class PathLabelInfoComparer : IComparer<PathLabelInfo>
    {
        /// <summary>
        /// A null sorts before any non-null item; two nulls are equal.
        /// </summary>
        public int Compare(PathLabelInfo x, PathLabelInfo y)
        {
            if (x == null && y == null) {
                return 0;
            }
            if (x == null) {
                return -1;
            }

            if (y == null) {
                return 1;
            }

            // Reached only when both x and y are non-null, so y is passed on to
            // CompareTo.
            return x.CompareTo(y);
        }
    }
}
