/*
 * Drives a DAW push switch and its LED. Each press sends Press to the DAW. A release sends Release
 * only if a press was sent first, so the DAW gets matched pairs. The LED is lit either from LED
 * messages arriving from the DAW or, with lightWhilstPressed, locally while the switch is held.
 * The constructor's assertion forbids using both sources together.
 */
using PRIRORA.IpMidi.Daw;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
namespace PRIRORA.AudioServer.DawControl.DawAssignerFunctions
{
    public class SwitchLedDawAssignerFunction : DawAssignerFunction
    {
        /// <summary>
        /// True from a sent Press until the next Release. For example, with Press, Release,
        /// Release, the DAW gets Press and Release, and the second release sends nothing.
        /// </summary>
        private bool pressSent;
        private readonly bool lightWhilstPressed;

        public SwitchLedDawAssignerFunction(FunctionId functionId,
          string[] legends, DawControlMessage dawControlMessage,
          bool sendOnAllPorts = false, bool sendsToDaw = true,
          bool receivesFromDaw = true,
          bool lightWhilstPressed = false)
          : base(functionId, legends, DisplayAs.Push, dawControlMessage,
          sendsToDaw, receivesFromDaw, sendOnAllPorts)
        {
            // Lighting while pressed and receiving LED state from the DAW would both drive the
            // same LED, so the two options are mutually exclusive.
            PriroraAssert.Assert(!(lightWhilstPressed & receivesFromDaw));
            this.lightWhilstPressed = lightWhilstPressed;

            if (this.lightWhilstPressed)
            {
                // The output is reserved for the local LED, and the LED starts off.
                SetOutputValidity(OutputValidity.Reserved, true);
                UpdateLedForSwitchPress(false);
            }
        }

        /// <summary>
        /// A single shared Off instance is returned as the default for every instance.
        /// </summary>
        private static readonly LedValueEventArgs s_defaultValue = LedValueEventArgs.Off;
        protected override ValueEventArgs GetDefaultValue()
        {
            return s_defaultValue;
        }

        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs switchArgs = e as SwitchValueEventArgs;
            if (switchArgs != null)
            {
                switch (switchArgs.SwitchValue)
                {
                case SwitchEventType.Press:
                    SendToDaw(SwitchDawControlValue.Press);
                    pressSent = true;
                    break;

                case SwitchEventType.Release:
                    if (pressSent)
                    {
                        SendToDaw(SwitchDawControlValue.Release);
                    }
                    pressSent = false;
                    break;
                }

                // The LED is on only for a Press. Any other switch value turns it off.
                if (lightWhilstPressed)
                {
                    UpdateLedForSwitchPress(switchArgs.SwitchValue == SwitchEventType.Press);
                }
            }
        }

        private void UpdateLedForSwitchPress(bool pressed)
        {
            // Precondition: only functions built with lightWhilstPressed may drive the LED
            // locally.
            PriroraAssert.Assert(lightWhilstPressed, "SwitchLedDawAssignerFunction: " +
              "UpdateLedForSwitchPress() only valid for switches set to light " +
              "whilst pressed.");

            SendToDisplays(pressed
                         ? LedValueEventArgs.On
                         : LedValueEventArgs.Off);
        }

        protected override void ProcessDawInput(DawControlMessage dawControlMessage,
          DawControlValue valueToProcess)
        {
            LedDawControlValue ledValue = valueToProcess
                                              as LedDawControlValue;
            if (ledValue != null)
            {
                // Any DAW LED state other than Off is shown as On.
                SendToDisplays(ledValue.Value == LedDawControlValue.LedState.Off
                             ? LedValueEventArgs.Off
                             : LedValueEventArgs.On);
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                  "SwitchLedDawAssignerFunction {0} received DAW input {1} for " +
                  "message {2}", Id, valueToProcess, dawControlMessage);
            }
            else
            {
                // DAW values that are not LED values are only logged as errors, and displays are
                // left unchanged.
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                  "SwitchLedDawAssignerFunction.ProcessDawInput received input " +
                  "of unsupported type {0}.", valueToProcess.GetType());
            }
        }
    }
}
