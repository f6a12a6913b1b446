/*
 * Supplies an abstract meter assigner base whose two meter sources are formatted from the first
 * and second components of the standard stereo format.
 */
using System.Collections.Generic;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DawControl.Assigner;
using PRIRORA.DawControl.Assigner.DawAssignerFunctions;
using PRIRORA.NetworkTypes;


namespace PRIRORA.AudioServer.Common.DawControl
{
    /// <summary>
    /// Implements a DAW assigner function (top row) for a standard stereo format meter: L & R.
    /// </summary>
    public abstract class StandardStereoMeterDawAssignerFunction : MeterDawAssignerFunction
    {
        protected StandardStereoMeterDawAssignerFunction(FunctionId functionId, string[] legends)
            : base(functionId, legends, s_dawMeterSourceFormattingInfo[0], s_dawMeterSourceFormattingInfo[1])
        {  }

        /// <summary>
        /// Static, so it is initialised before any constructor reads it. It holds entries built
        /// from StereoFormat.FormatComponents[0] and [1], and the constructor passes entries 0 and
        /// 1 to the base in that order.
        /// </summary>
        private static readonly IReadOnlyList<MeterSourceFormattingInfo> s_dawMeterSourceFormattingInfo = new[]
        {
            MeterSourceFormattingInfoHelper.ToMeterSourceFormattingInfo(StandardFormats.StereoFormat.FormatComponents[0]),
            MeterSourceFormattingInfoHelper.ToMeterSourceFormattingInfo(StandardFormats.StereoFormat.FormatComponents[1]),
        };
    }
}
