/*
 * Base for enum-valued generic functions that build an assigner, a storage and a grouping from
 * their constructor arguments and hand all three to SetFunctions in one call. The regularity picks
 * the grouping and the noStorage flag picks the storage. Subclasses supply only the arguments.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectStore;

namespace AudioServer
{
    /// <summary>
    /// An EnumGenericFunction with custom storage and grouping based on configuration
    /// </summary>
    internal abstract class PageOptions<T> : EnumGenericFunction<T>
        where T : struct
    {
        /// <summary>
        /// constructor
        /// </summary>
        protected PageOptions(String name, AssignerRegularity klass, int track, int device, String[] channelNames,
            T initialValue, bool noStorage,
            IEnumerable<T> functionsToUpdate = null)
            : base(new EnumValueEventArgs<T>(initialValue), functionsToUpdate, false)
        {
            var assigner = new EnumGenericAssignerFunction<T>(name, klass, track, device, channelNames, this);
            GenericGrouping grouping;
            // Slave regularities get grouping linked to their master. Every other regularity gets
            // a master-slave grouping that does no grouping.
            if (!AssignerRegularityHelper.IsSlaveRegularity(klass))
                grouping = new NoGroupingMasterSlaveGenericGrouping(this);
            else
                grouping = new LinkToMasterSlaveGenericGrouping(this);
            GenericStorage storage;
            // noStorage true swaps showfile storage for NoGenericStorage, which also triggers the
            // validity setting below.
            if (!noStorage)
                storage = new ShowfileStorageGenericStorage(this);
            else
                storage = new NoGenericStorage(this);

            SetFunctions(assigner, storage, grouping);
            // This runs only without storage, after SetFunctions has attached the assigner, and
            // marks its ShowfileLoaded input validity true directly.
            if (noStorage) assigner.SetInputValidity(InputValidity.ShowfileLoaded, true);
        }
    }
}
