using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Represents a list of destination <see cref="DeviceHelperEditorSerializer"/> objects.
    /// </summary>
    internal sealed class ConditionEventArgsEditorSerializer : ServerHelperEditorSerializer
    {
        /// <summary>
        /// Initializes a new <see cref="ConditionEventArgsEditorSerializer"/>.
        /// </summary>
        /// <param name="listBuilder">The <see cref="PackageInvokerEditorSerializer"/>.</param>
        /// <param name="destAddresses">The destination addresses.</param>
        public ConditionEventArgsEditorSerializer(PackageInvokerEditorSerializer listBuilder,
                                             IEnumerable<Address> destAddresses) : base(listBuilder.BuildTreeNodeAndReplaceBuilder(destAddresses))
        {
        }
    }
}
