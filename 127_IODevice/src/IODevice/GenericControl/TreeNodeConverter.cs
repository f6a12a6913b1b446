/*
 * Relays allocated-index changes to displays: the constructor creates the broadcasting function
 * and subscribes to the source, and each change event resends the full current index list.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.IODevice.GenericControl
{
    /// <summary>
    /// Broadcasts the allocated indices whenever they change.
    /// </summary>
    public class TreeNodeConverter
    {
        readonly AllocatedIndicesFunction indicesFunction;
        readonly PRIRORA.SolraLor.IReportsAllocatedIndices allocatedIndices;

        public TreeNodeConverter(AssignerRegularity regularity,
            PRIRORA.SolraLor.IReportsAllocatedIndices allocatedIndices)
        {
            this.indicesFunction = new AllocatedIndicesFunction(
                regularity);
            this.allocatedIndices = allocatedIndices;
            // Until the first change event fires, displays hold the function's initial empty list.
            this.allocatedIndices.AllocatedIndicesChanged +=
                OnAllocatedIndicesChanged;
        }

        void OnAllocatedIndicesChanged(object sender,
            EventArgs e)
        {
            // SendIndices copies the sequence into a new list, so displays receive a snapshot.
            this.indicesFunction.SendIndices(
                this.allocatedIndices.AllocatedIndices);
        }
    }
}
