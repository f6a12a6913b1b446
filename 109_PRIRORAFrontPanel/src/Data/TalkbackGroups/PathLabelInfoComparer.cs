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

            // Reached only when x is non-null, so y may still be null here and is passed on to
            // CompareTo.
            return x.CompareTo(y);
        }
    }
}
