/*
 * Defines the front/rear pan control as a limiting function over 0 to 1. It starts at 0, is shown
 * as front/rear, and caps the Depth parameter. The final true enables the alternate knob behaviour
 * in the base class.
 */
namespace AudioServer.Common
{
    using PRIRORA.GenericFunctionLib;

    using PRIRORA.AudioServer.Common.AudioUtils;

    using PRIRORA.NetworkTypes;

    using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    using PRIRORA.DisplayUtils;

    internal class PanFrontRearFunction : PanLimitingFunction
    {
        private static readonly RealValueEventArgs defaultInitValue = new RealValueEventArgs(0);

        public PanFrontRearFunction(string name, AssignerRegularity regularity, int regular, int functionNumber, PanSection panSection)
            : base(name, regularity, regular, functionNumber, StandardLegends.PanFrontRearLegends, panSection, defaultInitValue, 0, 1, DisplayAs.FrontRear, PanParameter.FrontRear, PanParameter.Depth, true)
        {
        }
    }
}
