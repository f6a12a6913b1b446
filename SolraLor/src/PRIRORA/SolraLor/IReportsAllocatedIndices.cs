using System;

namespace PRIRORA.SolraLor
{
    /// <summary>
    /// Reports which indices of a range (e.g. the device slots of a host) are allocated.
    /// </summary>
    public interface IReportsAllocatedIndices
    {
        int[] AllocatedIndices { get; }

        event EventHandler AllocatedIndicesChanged;
    }
}
