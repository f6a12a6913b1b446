using System.Windows.Controls;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen.Platform.SettingsViewer
{
    /// <summary>
    /// Viewer for a boolean setting of a function
    /// </summary>
    public class BoolSettingViewer : FunctionViewerControl
    {
        /// <summary>
        /// Constructor
        /// Will initilize a BoolSettingViewer for the given FunctionId
        /// </summary>
        /// <param name="assignerFunctionId">FunctionId, for which the viewer should be implemented</param>
        /// <param name="defaultValue">Initial value</param>
        public BoolSettingViewer(NetworkFunctionId assignerFunctionId, ValueEventArgs defaultValue = null)
            : base(assignerFunctionId, defaultValue)
        {
        }

        /// <summary>
        /// Small helper method to have a typesafe getter for the boolValue
        /// </summary>
        public bool GetBoolValue()
        {
            // Stays false when the value is missing or of another type; those cases are only
            // traced, never thrown.
            bool boolValue = false;
            lock (m_dataLock)
            {
                // Read Value once under the lock so the checks and the cast below all see the same
                // object.
                var  value = Value;
                if (value == null)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "BoolSetting has no value for function {0}", m_functionId);
                }
                else if (!(value is BoolValueEventArgs) && !(value is LedValueEventArgs))
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "BoolSetting value is not BoolValue for function {0} (it's {1})", m_functionId, value.GetType());
                }
                else if(value is BoolValueEventArgs) {
                   
                        // A switch value is taken as is; for an LED, any state other than Off
                        // counts as true.
                        boolValue = (value as BoolValueEventArgs).BoolValue;
                    
                }
                else
                    boolValue = (value as LedValueEventArgs).LedStatus != LedStatus.Off;
            }

            return boolValue;
        }
    }
}
