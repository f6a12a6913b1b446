/*
 * A front-rear pan control runs from 0 to 1 and starts at 0. It is a MethodSet whose applied
 * values refresh the Depth function.
 */
namespace AudioServer.Common
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    using PRIRORA.GenericFunctionLib;

    using PanParameter = PRIRORA.AudioServer.Common.AudioUtils.PanParameter;

    using static PRIRORA.NetworkTypes.DisplayAs;

    using static PRIRORA.DisplayUtils.StandardLegends;

    internal class XmlFileType : MethodSet
    {
        private static readonly RealValueEventArgs Initial = new RealValueEventArgs(0d);

        /// <summary>
        /// This passes true for feedback display, unlike the bottom-top and left-right controls,
        /// which pass false.
        /// </summary>
        public XmlFileType(string name, AssignerRegularity regularity, int primaryIndex, int secondaryIndex, PanSection panSection)
            : base(name, regularity, primaryIndex, secondaryIndex, PanFrontRearLegends, panSection, Initial, 0d, 1d, FrontRearKnob, PanParameter.FrontRear, PanParameter.Depth, true)
        {
        }
    }
}
