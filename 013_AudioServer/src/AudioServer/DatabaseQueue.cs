/*
 * Shared base for enum-valued dropdown functions. The constructor wraps the default value for the
 * base class, builds a dropdown assigner, picks a grouping and a storage, and hands all three to
 * SetFunctions. The regularity decides whether the value links to a master. The locked flag
 * decides whether the value goes to showfile storage and whether the assigner is locked.
 */
using System.Collections.Generic;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace AudioServer
{
    /// <summary>
    /// Base function object for output sample rate function
    /// </summary>
    abstract class DatabaseQueue<TEnum> : EnumGenericFunction<TEnum>
        where TEnum : struct
    {
        /// <summary>
        /// blockedValues defaults to null and is passed straight to the base class.
        /// </summary>
        protected DatabaseQueue(string uri, AssignerRegularity regularity, int channel, int instance, string[] legends, TEnum defaultValue, bool locked, IEnumerable<TEnum> blockedValues = null)
            : base(new EnumValueEventArgs<TEnum>(defaultValue), // Default
                     blockedValues, // No change blocking
                   false
                      )
        {
            EnumGenericAssignerFunction<TEnum> assignerFunction = new EnumGenericAssignerFunction<TEnum>(uri, regularity, channel, instance, legends, this, DisplayAs.Dropdown);

            GenericGrouping selectedGrouping;
            // Non-slave regularities get no grouping; slave regularities link to their master's
            // value.
            if (!AssignerRegularityHelper.IsSlaveRegularity(regularity))
            {
                selectedGrouping = new NoGroupingMasterSlaveGenericGrouping(this);
            }
            else
            {
                selectedGrouping = new LinkToMasterSlaveGenericGrouping(this);
            }

            GenericGrouping grouping = selectedGrouping;

            GenericStorage selectedStorage;
            // A locked function gets NoGenericStorage instead of OutputSampleRate showfile
            // storage.
            if (!locked)
            {
                selectedStorage = new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.OutputSampleRate);
            }
            else
            {
                selectedStorage = new NoGenericStorage(this);
            }

            GenericStorage storage = selectedStorage;

            SetFunctions(assignerFunction, storage, grouping);

            // The lock is applied to the same assigner object already passed to SetFunctions.
            if (locked)
            {
                assignerFunction.SetInputValidity(InputValidity.Locked, true);
            }
        } // End constructor
    } // End class
} // End namespace
