/*
 * Holds one path's regularity, its display number and its user label, and builds a system label
 * from the regularity's path name label plus that number. Comparisons order entries by regularity
 * and then by display number.
 */
using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Data.TalkbackGroups {
    public class PathLabelInfo: IComparable {
        public PathLabelInfo(AssignerRegularity regularity, int mappedIndex, string userLabel) {
            Regularity = regularity;
            MappedIndex = mappedIndex;
            UserLabel = userLabel;
            SystemLabel = $"{AssignerRegularityPathNameHelper.PathNameLabel(Regularity)} {MappedIndex}";
        }

        public AssignerRegularity Regularity { get; }
        public int MappedIndex { get; }
        public string SystemLabel { get; }
        public string UserLabel { get; }

        public int CompareTo(object obj) {
            if (obj is PathLabelInfo pathLabelInfo) {
                return CompareTo(pathLabelInfo);
            }

            // Anything that is not a PathLabelInfo, null included, sorts before this instance.
            return 1;
        }

        public int CompareTo(PathLabelInfo other) {
            // Only Regularity and MappedIndex count, so entries differing just in labels compare
            // equal.
            if (Regularity != other.Regularity) {
                return Regularity < other.Regularity ? -1 : 1;
            }

            if (MappedIndex == other.MappedIndex) {
                return 0;
            }

            return MappedIndex < other.MappedIndex ? -1 : 1;
        }

    }
}
