using System;
using System.Diagnostics;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen.Platform.SettingsViewer
{
    /// <summary>
    /// Manages a real setting in the ASYSR
    /// </summary>
    public class RealSettingViewer : FunctionViewerControl
    {
        /// <param name="assignerFunctionId">The ASYSR function ID</param>
        /// <param name="defaultValue">Passed to the base control as the default value (optional).</param>
        public RealSettingViewer(NetworkFunctionId assignerFunctionId, ValueEventArgs defaultValue = null) : base(assignerFunctionId, defaultValue)
        {
        }

        private PrepareEventArgs activeNamesAndsyncObjectLength;

        /// <summary>
        /// arg of the last <see cref="Prepare"/> call
        /// </summary>
        public PrepareEventArgs LastPrepareArgs
        {
            get { return activeNamesAndsyncObjectLength; }
            private set { activeNamesAndsyncObjectLength = value; }
        }


        /// <summary>
        /// Gets the real value of this function.
        /// If there is no value or it is not a real value, an error is traced and 1 is returned.
        /// </summary>
        /// <returns>the real value, or 1 if none is available</returns>
        public double GetRealValue()
        {
            // Stays 1 on both error paths. Only a RealValueEventArgs replaces it.
            double functionValue = 1;
            lock (m_dataLock)
            {
                // Value is read once into a local, so the null check, the type check and the cast
                // all see the same object.
                ValueEventArgs value = Value;
                if (value == null)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "RealSetting has no value for function {0}", m_functionId);
                }
                else if (!(value is RealValueEventArgs))
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "RealSetting value is not RealValue for function {0} (it's {1})", m_functionId, value.GetType());
                }
                else
                    functionValue = (double)(value as RealValueEventArgs).RealValue;
            }
            return functionValue;
        }

        /// <summary>
        /// Gets the value of this function as an integer.
        /// If there is no real value, it returns 1.
        /// </summary>
        /// <returns>value rounded to the nearest integer</returns>
        public int GetIntValue()
        {
            // Convert.ToInt32 rounds halves to even, so 2.5 gives 2 and 3.5 gives 4. Values
            // outside the int range throw OverflowException instead of falling back to 1.
            return Convert.ToInt32(GetRealValue());
        }

        public override void Prepare(PrepareEventArgs e)
        {
            // Stored before the base call, so the args are kept even if base.Prepare throws.
            LastPrepareArgs = e;
            base.Prepare(e);
        }
    }
}
