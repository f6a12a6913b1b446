/*
 * Base for enum-valued switch functions that build their assigner, storage and grouping from
 * constructor arguments and then hand all three to SetFunctions together. The regularity picks the
 * grouping: slave regularities link to their master, and all others use master/slave grouping with
 * no link. noStorage selects no storage instead of showfile storage at window level, and it also
 * sets the assigner's input validity to Consistent.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal abstract class XmlFileList<T> : EnumGenericFunction<T> where T : struct
	{
        protected XmlFileList(string name, AssignerRegularity regularity, int channel, int index, string[] legends, T initialValue, bool noStorage, IEnumerable<T> include = null) : base(new EnumValueEventArgs<T>(initialValue), include, false)
		{
            EnumGenericAssignerFunction<T> switchesGenericAssignerFunction = new EnumGenericAssignerFunction<T>(name, regularity, channel, index,
			                                                                      legends, this, DisplayAs.Legends);

            // Allow the choice of T or F grouping for master/slave regularities
            GenericGrouping grouping;
		    if (!AssignerRegularityHelper.IsSlaveRegularity(regularity))
                grouping = new NoGroupingMasterSlaveGenericGrouping(this);
		    else
                grouping = new LinkToMasterSlaveGenericGrouping(this);

            GenericStorage storage;
		    if (!noStorage)
		        storage = new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Window);
		    else // Special handling for RemoteInputDeviceFunctions - prevents a StackOverflowException being thrown when updating these IO
		        storage = new NoGenericStorage(this);

            // The grouping and storage chosen above must both be set before this call.
            SetFunctions(switchesGenericAssignerFunction, storage, grouping);

            // Hack for input volumes
            if (noStorage)
                switchesGenericAssignerFunction.SetInputValidity(InputValidity.Consistent, true);
        }
	}
}
