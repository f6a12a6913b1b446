/*
 * Defines the left/right pan control over -1 to 1, starting at 0 and shown as a width. As a
 * limiting function, it refreshes the limitable function registered for Width when its value is
 * applied while enabled, and whenever it is enabled or disabled.
 */
namespace AudioServer.Common
{
    using PRIRORA.GenericFunctionLib;

    using PRIRORA.AudioServer.Common.AudioUtils;

    using PRIRORA.NetworkTypes;

    using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    using PRIRORA.DisplayUtils;

    internal class PanLeftRightFunction : PanLimitingFunction
    {
        private static readonly RealValueEventArgs defaultInitValue = new RealValueEventArgs(0);

        public PanLeftRightFunction(string name, AssignerRegularity regularity, int regular, int functionNumber, PanSection panSection)
            : base(name, regularity, regular, functionNumber, StandardLegends.PanLeftRightLegends, panSection, defaultInitValue, -1, 1, DisplayAs.Width, PanParameter.LeftRight, PanParameter.Width)
        {
        }
    }
}
