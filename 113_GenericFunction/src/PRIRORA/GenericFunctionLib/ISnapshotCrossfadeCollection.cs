/*
 * Gathers snapshottables with their regularity, regular, auto section and transition style;
 * FireAll takes the same keys plus a percent.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.GenericFunctionLib
{
    public interface ISnapshotCrossfadeCollection
    {
        void Add(AssignerRegularity regularity, int regular, AutoSection section, ISnapshottable snapshottable,
                 TransitionStyle transitionStyle);

        void FireAll(AssignerRegularity regularity, int regular, AutoSection section, TransitionStyle transitionStyle,
                     double percent);
    }
}
