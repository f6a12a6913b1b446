/*
 * Defines a pan height control for a pan section; the constructor only hands the base type
 * bottom-top legends, a 0 to 1 range with a default of 0, the pan-width display style and the
 * bottom-top and height parameters.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace AudioServer.Common
{
    /// <summary>
    /// A real generic function which represents the height of a panning section
    /// </summary>
    internal class OutlineType : ToolboxManager
    {
        private static readonly RealValueEventArgs ControlValue = new RealValueEventArgs(0);

        public OutlineType(string name, AssignerRegularity regularity, int regular, int index,
            PanSection panSection) : base(
            name, regularity, regular, index, StandardLegends.PanBottomTopLegends, panSection,
            ControlValue, 0, 1, DisplayAs.PanWidth, PanParameter.BottomTop, PanParameter.Height)
        {
            
        }
    }
}
