/*
 * Builds the source-side address groups by running the requested addresses through the given
 * object's ListPartitionAndReplacePage and handing the groups to the base class.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Validation;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal sealed class ActivityInfoOutlineAttribute : AssemblyDictionaryOutlineAttribute
    {
        public ActivityInfoOutlineAttribute(ProjectInvokerOutlineAttribute appender, IEnumerable<Address> toAddresses)
            : base(appender.ListPartitionAndReplacePage(toAddresses))
        {
        }
    }
}
