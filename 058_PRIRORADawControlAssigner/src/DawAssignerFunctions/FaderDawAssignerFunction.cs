/*
 * Links a fader to a DAW value that is a real number shown as gain, plus the DAW's Touched
 * message. Moving the fader sends its real value to the DAW, and touching or releasing it sends
 * Touched as true or false. DAW values come back as real values for the displays. The prepare data
 * tells the surface the expected value delay and the travel range.
 */
namespace PRIRORA.DawControl.Assigner.DawAssignerFunctions
{
    public class FaderDawAssignerFunction : DawAssignerFunction
    {
        public FaderDawAssignerFunction(PRIRORA.NetworkTypes.FunctionId functionId, string[] legends, DawControlMessage dawControlMessage, bool sendsToDaw = true, bool receivesFromDaw = true)
            : base(functionId, legends, PRIRORA.NetworkTypes.DisplayAs.DisplayAsGain, dawControlMessage, sendsToDaw, receivesFromDaw)
        {
			// Registers Touched as a second message that this function sends to the DAW but does
			// not receive from it, so touch state goes out separately from the fader value.
			AddAdditionalMessageHandler(DawControlMessage.Touched, true, false);
        }

        #region Overrides

        protected override PRIRORA.NetworkTypes.ValueEventArgs GetDefaultValue()
        {
            return s_defaultValue;
        }

        /// <summary>
        /// Real values go to the DAW on the function's main message, and touch events go on
        /// Touched. Any other argument type is traced as an error and sent nowhere.
        /// </summary>
        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            PRIRORA.NetworkTypes.RealValueEventArgs faderArgs = e as PRIRORA.NetworkTypes.RealValueEventArgs;
            PRIRORA.NetworkTypes.TouchValueEventArgs touchArgs;

            if (faderArgs != null)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, "Received {0} dB, sending to DAW handler", faderArgs.RealValue);

                SendToDaw(new DoubleDawControlValue(faderArgs.RealValue));
            }
			else if ((touchArgs = e as PRIRORA.NetworkTypes.TouchValueEventArgs) != null)
			{
				System.Nullable<bool> sendResult;

				// Any touch value other than TouchOn or TouchOff is sent as False, so an
				// unrecognised state leaves the DAW seeing the fader as released.
				switch (touchArgs.TouchValue)
				{
					case PRIRORA.NetworkTypes.TouchEventType.TouchOn:
						SendToDaw(DawControlMessage.Touched, BoolDawControlValue.True, out sendResult);
						break;

					case PRIRORA.NetworkTypes.TouchEventType.TouchOff:
						SendToDaw(DawControlMessage.Touched, BoolDawControlValue.False, out sendResult);
						break;

					default:
						SendToDaw(DawControlMessage.Touched, BoolDawControlValue.False, out sendResult);
						break;
				}
			}
			else
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "FaderDawAssignerFunction.Input received {0} but needs RealValueEventArgs", e.GetType());
            }
        }

        protected override void ProcessDawInput(DawControlMessage dawControlMessage, DawControlValue valueToProcess)
        {
            DoubleDawControlValue handlerCartArgs = valueToProcess as DoubleDawControlValue;

            // Only DoubleDawControlValue is accepted; other types are traced with their type and
            // are not shown.
            if (handlerCartArgs != null)
            {
                SendToDisplays(new PRIRORA.NetworkTypes.RealValueEventArgs(handlerCartArgs.Value));
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "FaderDawAssignerFunction {0} received DAW input {1} for message {2}", 
                    Id, valueToProcess, dawControlMessage);
            }
            else
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, 
                    "FaderDawAssignerFunction.ProcessDawInput received input of unsupported type {0}.", 
                    valueToProcess.GetType());
            }
        }

        /// <summary>
        /// Reuses existing delayed-value real prepare data or installs a new instance. It then
        /// overwrites the delay, travel range and display mode on every call before the base
        /// CollatePrepareData runs.
        /// </summary>
        protected override void CollatePrepareData()
        {
            PRIRORA.NetworkTypes.DelayedValueRealPrepareEventArgs prepareData = PrepareData as PRIRORA.NetworkTypes.DelayedValueRealPrepareEventArgs;

            if (prepareData == null)
            {
                prepareData = new PRIRORA.NetworkTypes.DelayedValueRealPrepareEventArgs();
                PrepareData = prepareData;
            }

            prepareData.LikelyValueDelayMs = 120;

            prepareData.TravelMin = -10000;
            prepareData.TravelMax = 10;
            prepareData.DisplayAs = PRIRORA.NetworkTypes.DisplayAs.DisplayAsGain;

            base.CollatePrepareData();
        }

        #endregion
        
        #region Variables
        /// <summary>
        /// The default shown before any DAW value arrives is 0.0.
        /// </summary>
        private static readonly PRIRORA.NetworkTypes.RealValueEventArgs s_defaultValue = new PRIRORA.NetworkTypes.RealValueEventArgs(0.0);
        #endregion
    }
}
