/*
 * A per-console function, named after its owner with a .SelectedIndex suffix, that shows an
 * integer on its displays and ignores any input.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// Assigned function to display selected index from selectSwitchmgr
    /// </summary>
    internal class PageAttributeMemoryResolver : AssignerFunction
    {
        public PageAttributeMemoryResolver(string name)
            : base(
                name + ".SelectedIndex",
                AssignerRegularity.PerConsole,
                0,
                0,
                DisplayAs.DisplayAsInt,
                null,
                InputValidity.InputInvalid,
                OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown,
                LedColourType.NotSet)
        {
        }

        /// <summary>
        /// Write-only. Each assignment sends the value at once as an integer display without
        /// storing it.
        /// </summary>
        public int ReplaceTemplateAndJoinDirectory { set => SendToDisplays(new IntValueEventArgs(value)); }

        /// <summary>
        /// Input is marked invalid in the constructor, and any value received here is discarded.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
