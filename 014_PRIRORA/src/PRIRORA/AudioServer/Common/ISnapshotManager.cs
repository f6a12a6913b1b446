/*
 * Registers snapshottable objects with a snapshot manager, one at a time.
 */
using PRIRORA.GenericFunctionLib;

#pragma warning disable 1591

namespace PRIRORA.AudioServer.Common
{
    public interface ISnapshotManager
    {
        void Add(ISnapshottable snapshottableThing);
    }
}
