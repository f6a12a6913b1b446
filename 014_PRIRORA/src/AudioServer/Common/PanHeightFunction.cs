/*
 * Defines the height pan control over 0 to 100, starting at 100 and shown in absolute decibels.
 * Each output is capped against the BottomTop parameter by XyPanner.LimitHeight. With readOnly
 * set, the base pins the value to its initial value and reports the input as read-only.
 */
namespace AudioServer.Common
{
    using PRIRORA.GenericFunctionLib;

    using PRIRORA.AudioServer.Common.AudioUtils;

    using PRIRORA.NetworkTypes;

    using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    using PRIRORA.DisplayUtils;

    internal class PanHeightFunction : PanLimitableFunction
    {
        private static readonly RealValueEventArgs defaultInitValue = new RealValueEventArgs(100);
        /// <summary>
        /// Both initial values are 100, so readOnly only changes which shared instance is passed.
        /// </summary>
        private static readonly RealValueEventArgs readOnlyInitValue = new RealValueEventArgs(100);

        public PanHeightFunction(string name, AssignerRegularity regularity, int regular, int functionNumber, PanSection panSection, bool readOnly = false)
            : base(name, regularity, regular, functionNumber, StandardLegends.PanHeightLegends, panSection, readOnly ? readOnlyInitValue : defaultInitValue, 0, 100, DisplayAs.DecibelsAbsolute, PanParameter.Height, PanParameter.BottomTop, XyPanner.LimitHeight, readOnly)
        {
        }
    }
}
