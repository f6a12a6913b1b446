/*
 * Reads a boolean setting from the value held by the FunctionViewerControl base, under its data
 * lock. Both a bool value and an LED status are accepted; any other value logs an error and yields
 * false.
 */
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;
using System.Diagnostics;

namespace PRIRORA.RalneRen.SettingsViewer
{
    /// <summary>
    /// Viewer class for BoolSettings.
    /// </summary>
    public class BoolSettingViewer : FunctionViewerControl
    {

        /// <summary>
        /// Passes the function id and optional default value straight to the base viewer; this
        /// class keeps no state of its own.
        /// </summary>
        public BoolSettingViewer(NetworkFunctionId assignerFunctionId, ValueEventArgs defaultValue = null) : base(assignerFunctionId, defaultValue) { }
        

        /// <summary>
        /// Syncronized BoolSetting value.
        /// </summary>
        /// <returns> The BoolSetting value, or false if no usable value is available.</returns>
        new public bool GetBoolValue()
        {
            bool result = false;

            // Holding m_dataLock keeps the read of base.Value and its type checks consistent with
            // other code using that lock.
            lock (m_dataLock)
            {
                ValueEventArgs data = base.Value;

                if (data == null)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "BoolSetting has no value for function {0}", m_functionId);
                }
                else if (!(data is BoolValueEventArgs) && !(data is LedValueEventArgs))
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "BoolSetting value is not BoolValue for function {0} (it's {1})", m_functionId, data.GetType());
                }
                else
                {
                    // An LED status reads as true unless it is OFF, so any other LED state counts
                    // as on.
                    result = data is BoolValueEventArgs 
                        ? (data as BoolValueEventArgs).BoolValue
                        : (data as LedValueEventArgs).LedStatus != LedStatus.OFF;
                }
            }

            return result;
        }
    }
}
