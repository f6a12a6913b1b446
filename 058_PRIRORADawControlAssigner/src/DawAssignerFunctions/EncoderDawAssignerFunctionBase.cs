/*
 * Shared base for encoder functions that both send to and receive from the DAW and display as a
 * DAW encoder. Values coming back from the DAW must be integers, and they are forwarded to the
 * displays as LED ring values; subclasses supply the input side. Until a DAW value arrives, the
 * default shown is the LED ring's Off state.
 */
namespace PRIRORA.DawControl.Assigner.DawAssignerFunctions
{
    public class EncoderDawAssignerFunctionBase : DawAssignerFunction
    {
        #region Constructors
        
        /// <summary>
        /// Protected, so it is only built through subclasses; sendsToDaw and receivesFromDaw are
        /// fixed to true here rather than left to the caller.
        /// </summary>
        protected EncoderDawAssignerFunctionBase(PRIRORA.NetworkTypes.FunctionId functionId, string[] legends,
            DawControlMessage dawControlMessage,
            System.Nullable<OutgoingMessagePortBehaviour> outgoingMessagePortBehaviour = default, 
            System.Nullable<IncomingMessagePortBehaviour> incomingMessagePortBehaviour = default)
            : base(functionId, legends, PRIRORA.NetworkTypes.DisplayAs.DisplayAsDawEncoder, dawControlMessage, true, true, outgoingMessagePortBehaviour, incomingMessagePortBehaviour)
        {
        }

        #endregion

        #region Overrides

        protected override PRIRORA.NetworkTypes.ValueEventArgs GetDefaultValue()
        {
            return s_defaultValue;
        }

        protected override void ProcessDawInput(DawControlMessage dawControlMessage, DawControlValue valueToProcess)
        {
            IntDawControlValue intDawControlValue = valueToProcess as IntDawControlValue;

            // Any value other than IntDawControlValue is traced as an error with its runtime type,
            // and nothing reaches the displays.
            if (intDawControlValue != null)
            {
                SendToDisplays(new PRIRORA.NetworkTypes.DawLedRingValueEventArgs(intDawControlValue.Value));
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, 
                    "EncoderDawAssignerFunction \"{0}\" received DAW input {1} for message {2}", 
                    Id, valueToProcess, dawControlMessage);
            }
            else
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, 
                    "EncoderDawAssignerFunction.ProcessDawInput \"{0}\" received input of unsupported type {1}.", 
                    Id, valueToProcess.GetType());
            }
        }
        
        #endregion Overrides
        
        #region Variables
        
        private static readonly PRIRORA.NetworkTypes.DawLedRingValueEventArgs s_defaultValue = PRIRORA.NetworkTypes.DawLedRingValueEventArgs.Off;
        
        #endregion Variables
    }
}
