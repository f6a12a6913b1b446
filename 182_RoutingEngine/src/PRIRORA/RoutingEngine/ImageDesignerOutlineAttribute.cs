/*
 * Builds the destination-side address groups by running the requested addresses through the given
 * collector's ListPartitionAndReplacePage and handing the groups to the base class.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.Validation;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal sealed class ImageDesignerOutlineAttribute : AssemblyDictionaryOutlineAttribute
    {
        public ImageDesignerOutlineAttribute(ToolboxTreeOutlineAttribute collector, IEnumerable<Address> toAddresses)
            : base(collector.ListPartitionAndReplacePage(toAddresses))
        {
        }
    }
}
