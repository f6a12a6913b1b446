/*
 * A height pan control runs from 0 to 100 and starts at 100. The BottomTop function's current
 * value caps it through XyPanner.LimitHeight.
 */
namespace AudioServer.Common
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;

    using PRIRORA.GenericFunctionLib;

    using PanParameter = PRIRORA.AudioServer.Common.AudioUtils.PanParameter;

    using XyPanner = PRIRORA.AudioServer.Common.AudioUtils.XyPanner;

    using static PRIRORA.NetworkTypes.DisplayAs;

    using static PRIRORA.DisplayUtils.StandardLegends;

    internal class OutlineResolver : PackageStack
    {
        private static readonly RealValueEventArgs Initial = new RealValueEventArgs(100d);

        private static readonly RealValueEventArgs SecondInitial = new RealValueEventArgs(100d);

        /// <summary>
        /// With fixedAtInitValue, SecondInitial is used, and PackageStack holds the value at it and
        /// marks input invalid. Both instances hold 100, so the starting value is the same in
        /// either mode.
        /// </summary>
        public OutlineResolver(string name, AssignerRegularity regularity, int primaryIndex, int secondaryIndex, PanSection panSection, bool fixedAtInitValue = false)
            : base(
                name,
                regularity,
                primaryIndex,
                secondaryIndex,
                PanHeightLegends,
                panSection,
                fixedAtInitValue ? SecondInitial : Initial,
                minimumValue: 0d,
                maximumValue: 100d,
                HeightKnob,
                PanParameter.Height,
                PanParameter.BottomTop,
                XyPanner.LimitHeight,
                fixedAtInitValue)
        {
        }
    }
}
