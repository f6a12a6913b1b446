/*
 * A base for pulse macros that recalibrate a gain compensation point. On firing, the current
 * formatted value of the subclass-supplied gain, minus DefaultOffset, is limited to the point
 * parameter's decibel range and requested on the point parameter. A missing parameter is traced as
 * an error and nothing is set.
 */
using System.Diagnostics;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.TempestDante.IODevice.Control
{
    public abstract class ResetGainCompensationDeviceParameter : MacroDeviceParameter
    {
        protected static readonly TraceSource s_traceSource = new SeverityTraceSource("TempestDante.IODevice.Control.ResetGainCompensationDeviceParameter", SourceLevels.Information);

        protected ResetGainCompensationDeviceParameter(ParameterContext context) : base(context)
        {
            PriroraAssert.Assert(context != null, "context != null");
        }

        #region Set Methods

        protected sealed override void Fire()
        {
            DecibelValueDeviceParameter gainParameter = CompensatedGainParameter;
            if (gainParameter == null)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "Compensated gain parameter is unavailable for {0}.", this);
                // Returning here still lets MacroDeviceParameter report the pulse as successful,
                // so a missing parameter shows only in the trace.
                return;
            }

            DecibelValueDeviceParameter pointParameter = CompensationPointParameter;
            if (pointParameter == null)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "Compensation point parameter is unavailable for {0}.", this);
                return;
            }

            float targetValue = gainParameter.FormattedValue - DefaultOffset;
            DecibelRange range = pointParameter.Range;
            // For example, a gain of 6 dB with an offset of 2 gives 4; a range of -10 to 3 dB
            // limits it to 3, and with no range the 4 is used as it is.
            float limitedValue = range != null ? RangeLimitHelper.RangeLimit(targetValue, (float)range.LowerLimitDecibels, (float)range.UpperLimitDecibels) : targetValue;
            s_traceSource.TraceEvent(TraceEventType.Information, 0, "Recalibrating gain compensation for {0} to {1}.", pointParameter, limitedValue);
            pointParameter.RequestSet(limitedValue);
        }

        #endregion

        protected abstract DecibelValueDeviceParameter CompensatedGainParameter { get; }
        protected abstract DecibelValueDeviceParameter CompensationPointParameter { get; }
        protected abstract float DefaultOffset { get; }
    }
}
