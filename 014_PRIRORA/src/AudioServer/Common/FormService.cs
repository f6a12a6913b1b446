/*
 * A left-right pan control runs from -1 to 1 and starts at 0. It is a MethodSet whose applied
 * values refresh the Width function.
 */
namespace AudioServer.Common
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    using PRIRORA.GenericFunctionLib;

    using PanParameter = PRIRORA.AudioServer.Common.AudioUtils.PanParameter;

    using static PRIRORA.NetworkTypes.DisplayAs;

    using static PRIRORA.DisplayUtils.StandardLegends;

    internal class FormService : MethodSet
    {
        private static readonly RealValueEventArgs Initial = new RealValueEventArgs(0d);

        /// <summary>
        /// Feedback display is off, and the LeftRightKnob display is shown with the left-right
        /// legends.
        /// </summary>
        public FormService(string name, AssignerRegularity regularity, int primaryIndex, int secondaryIndex, PanSection panSection)
            : base(name, regularity, primaryIndex, secondaryIndex, PanLeftRightLegends, panSection, Initial, -1d, 1d, LeftRightKnob, PanParameter.LeftRight, PanParameter.Width, false)
        {
        }
    }
}
