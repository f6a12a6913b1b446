/*
 * Processing block in the DynamicAutomation section with no LED colour set; its constructor also
 * builds a TextFileResolver from the same arguments and this block.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// A pass-through UNDO processing block
    /// </summary>
    internal class PackageEditor : ProcessingBlock
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PackageEditor(AssignerRegularity componentsHasChanged, int drivePart)
            : base(componentsHasChanged, drivePart, AutoSection.DynamicAutomation, LedColourType.NotSet, false, false)
        {
            // The new resolver is not stored here.
            new TextFileResolver(componentsHasChanged, drivePart, this);
        }
    }
}
