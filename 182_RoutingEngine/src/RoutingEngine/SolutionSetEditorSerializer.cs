using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Represents a list of source <see cref="DeviceHelperEditorSerializer"/> objects.
    /// </summary>
    internal sealed class SolutionSetEditorSerializer : ServerHelperEditorSerializer
    {
        /// <summary>
        /// Initializes a new <see cref="SolutionSetEditorSerializer"/>.
        /// </summary>
        /// <param name="listBuilder">The <see cref="ActivatorConverterEditorSerializer"/>.</param>
        /// <param name="sourceAddresses">The source addresses.</param>
        public SolutionSetEditorSerializer(ActivatorConverterEditorSerializer listBuilder,
                                             IEnumerable<Address> sourceAddresses) : base(listBuilder.BuildTreeNodeAndReplaceBuilder(sourceAddresses))
        {
        }
    }
}
