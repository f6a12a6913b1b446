#region Using Directives

using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.Severity;
using PRIRORA.AudioServer.Common.AudioUtils.Downmixing;

#endregion

namespace AudioServer
{
    /// <summary>
    ///  Group-aware meter assigner function that can apply an optional
    ///  format component to the meter source info it produces.
    /// </summary>
    internal class Aspect : GroupService
    {

        #region Private Fields

        /// <summary>
        /// The trace source name is the identifier that appears in trace output, so filters and log
        /// searches keyed on it depend on this exact string.
        /// </summary>
        private static readonly SeverityTraceSource _traceSource =
            new SeverityTraceSource("SingleSlaveGroupAwareMeterAssignerFunction", SourceLevels.Information);

        #endregion

        #region Public Properties

        /// <summary>
        /// Optional format component to maintain when generating MeterPrepareEventArgs. If not
        /// set, the default source info is used
        /// </summary>
        public FormatComponent FormatComponent { get; set; }

        #endregion
        
        #region Private Instance Methods

        /// <summary>
        ///  Compute a source info array.
        ///  
        ///  Overridden to create MeterPrepareEventArgs.SourceInfo with custom format info if the FormatComponent property
        ///  is set on the function
        /// </summary>
        protected override MeterPrepareEventArgs.SourceInfo GetSourceInfo(ProcessingBlock meterableProcessingBlock, int blockMeterIndex, int legNumberInBlock)
        {
            // Stays null on the unsupported-leg path, so callers must handle a null source info.
            MeterPrepareEventArgs.SourceInfo srcInfo = null;

            // Only leg 0 is handled; any other leg is logged as an error and yields null rather
            // than a source info.
            if (legNumberInBlock != 0)
            {
                _traceSource.TraceEvent(
                    TraceEventType.Error,
                    string.Format("GetSourceInfo given unsupported leg number {0}", legNumberInBlock));
                return null;
            }

            // The base result is fetched first so its meter entry can be kept when only the
            // formatting is replaced.
            MeterPrepareEventArgs.SourceInfo defaultInfo = base.GetSourceInfo(meterableProcessingBlock, blockMeterIndex, legNumberInBlock);

            // Read once into a local so the null check and the use below see the same value if the
            // property is set from elsewhere.
            FormatComponent formatInfo = FormatComponent;

            // Falls back to the base info when no format component is set or the base returned
            // null; otherwise the base meter entry is paired with the custom formatting.
            srcInfo = formatInfo == null || defaultInfo == null ?
                defaultInfo :
                new MeterPrepareEventArgs.SourceInfo(defaultInfo.MeterEntry, formatInfo.ToMeterSourceFormattingInfo());

            return srcInfo;
        }

        #endregion
    }
}
