/*
 * Implements a tap-tempo assignable function. Switch input drives a TempoTapTimer, and the
 * resulting real value is forwarded through a hidden helper control assigned to another named
 * function. Prepare data flows back through the same helper, so this function copies that
 * function's colour and validity and passes its real-valued prepare data to the timer.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen.Platform.TempoTapTimer
{
    public class TempoTapFunction : AssignerFunction
    {
        readonly AutoEventAssignerControl helperControl;
        readonly TempoTapTimer tapTimer;
        private RealValueEventArgs lastTapValue;

        public TempoTapFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, string originalFunctionName, AssignerFunctionLocation originalFunctionLocation)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsTime, LedValueEventArgs.Off, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsMilliseconds, LedColourType.NotSet, true)
        {
            AddLegends(legends);

            tapTimer = new TempoTapTimer();

            // Example: a function named "Tap" gets a helper named "Tap_HelperCtrl".
            helperControl = new AutoEventAssignerControl(string.Concat(name,"_HelperCtrl"), AssignerRegularity.PerAutomatic, 0, 0);

            // Subscribing before AssignByName means that any PrepareChanged raised while the
            // assignment is made is already handled.
            helperControl.PrepareChanged += OnHelperPrepareChanged;

            Assigner.TheAssigner.AssignByName(helperControl, originalFunctionName, regularity, regular, index, originalFunctionLocation);
        }

        private void OnHelperPrepareChanged(object sender, PrepareEventArgs e)
        {
            SetBaseColour(e.BaseColour, true);

            // Any validity other than InputInvalid is treated as Valid, and input and output
            // validity always move together.
            if (e.InputValid == InputValidity.InputInvalid)
            {
                SetInputValidity(InputValidity.InputInvalid, true);
                SetOutputValidity(OutputValidity.OutputInvalid, true);
            }
            else
            {
                SetInputValidity(InputValidity.InputValid, true);
                SetOutputValidity(OutputValidity.OutputValid, true);
            }

            if (e is RealPrepareEventArgs realEvent)
            {
                tapTimer.HandlePrepareData(realEvent);
            }
        }

        /// <summary>
        /// Press both taps and sends, tapping first so the send carries the new value. Off only
        /// taps and keeps the result, so a later On sends the value from that Off tap. Input that
        /// is not a switch event is ignored.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            if (e is SwitchValueEventArgs valueSwitch)
            {
                if (valueSwitch.SwitchValue == SwitchEventType.Press || valueSwitch.SwitchValue == SwitchEventType.Off)
                {
                    lastTapValue = tapTimer.TapInput();
                }

                if (valueSwitch.SwitchValue == SwitchEventType.Press || valueSwitch.SwitchValue == SwitchEventType.On)
                {
                    SendToDisplays(LedValueEventArgs.On);

                    // The value is sent only when a tap has produced one. Release and NotSet clear
                    // it, so a later On without a new tap sends nothing.
                    if (lastTapValue is {} _)
                    {
                        helperControl.Send(lastTapValue);
                    }
                }

                if (valueSwitch.SwitchValue == SwitchEventType.Release || valueSwitch.SwitchValue == SwitchEventType.NotSet)
                {
                    SendToDisplays(LedValueEventArgs.Off);

                    lastTapValue = null;
                }
            }
        }
    }
}
