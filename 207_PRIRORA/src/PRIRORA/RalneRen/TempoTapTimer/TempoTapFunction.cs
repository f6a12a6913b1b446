/*
 * Turns a tap switch into a tempo that is passed on to another assigned function. The constructor
 * hooks a helper control to the function named by originalFunctionName. Prepare events from that
 * function copy its colour and validity here and give its scaled range to the TempoTapTimer.
 * Switch input taps the timer and sends the resulting tempo through the helper. The function
 * starts with input and output invalid and its LED off, until a prepare event reporting valid
 * input changes that.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.TempoTapTimer
{
    /// <summary>
    /// function to allow tempo measurement to be taken
    /// </summary>
    public class TempoTapFunction : AssignerFunction
    {
        /// <summary>
        /// The helper is assigned to the original function: its PrepareChanged event drives this
        /// function's state, and its Send pushes tapped tempos to that function.
        /// </summary>
        private readonly AutoEventAssignerControl _mHelperCtrl;
        private readonly TempoTapTimer _mTempoTapTimer;
        /// <summary>
        /// Holds the tempo from the latest press until a release or off clears it. It is null when
        /// the timer rejected the tap.
        /// </summary>
        private RealValueEventArgs _mPreviousTempoEvent;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name of the assigner function</param>
        /// <param name="regularity">Fixed/Switch/Variable function</param>
        /// <param name="regular">Value or Switch number</param>
        /// <param name="index">Index (if any)</param>
        /// <param name="legends">Legends which may be used on a primitive display eg LED front switches</param>
        /// <param name="originalFunctionName"> </param>
        /// <param name="originalFunctionLocation"> </param>
        public TempoTapFunction(string name,
                                AssignerRegularity regularity,
                                int regular,
                                int index,
                                string[] legends,
                                string originalFunctionName,
                                AssignerFunctionLocation originalFunctionLocation)
            : base(name,
                   regularity,
                   regular,
                   index,
                   DisplayAs.DisplayAsSwitch,
                   LedValueEventArgs.Off,
                   InputValidity.InputInvalid,
                   OutputValidity.OutputInvalid,
                   DisplayUnits.DisplayUnitsUnknown)
        {
            AddLegends(legends);
            _mTempoTapTimer = new TempoTapTimer();
            _mHelperCtrl = new AutoEventAssignerControl(name + "_HelperCtrl");
            // The handler is attached before AssignByName, so prepare data raised during the
            // assignment is not lost.
            _mHelperCtrl.PrepareChanged += OnHelperPrepareChanged;

            Assigner.TheAssigner.AssignByName(_mHelperCtrl,
                                              originalFunctionName,
                                              regularity,
                                              regular,
                                              index,
                                              originalFunctionLocation);
        }

        /// <summary>
        /// Mirrors the target function: when the target accepts input, input and output here both
        /// become valid; otherwise both become invalid.
        /// </summary>
        private void OnHelperPrepareChanged(object s, PrepareEventArgs eventArgs)
        {
            SetBaseColour(eventArgs.BaseColour);
            if (eventArgs.InputValid == InputValidity.InputValid)
            {
                SetInputValidity(InputValidity.InputValid);
                SetOutputValidity(OutputValidity.OutputValid);
            }
            else
            {
                SetInputValidity(InputValidity.InputInvalid);
                SetOutputValidity(OutputValidity.OutputInvalid);
            }
            // Only real-valued prepare data carries a scaled range. That range becomes the timer's
            // clamp bounds, so with a range of 40 to 200 an average of 250 is reported as 200.
            var realPrepareEventArgs = eventArgs as RealPrepareEventArgs;
            if (realPrepareEventArgs != null)
            {
                _mTempoTapTimer.HandlePrepareData(realPrepareEventArgs);
            }
        }

        protected override void Input(ValueEventArgs switchValueEventArgs)
        {
            var switchValueEventArgsS = switchValueEventArgs as SwitchValueEventArgs;
            if (switchValueEventArgsS != null)
            {
                if (switchValueEventArgsS.SwitchValue == SwitchEventType.Press ||
                    switchValueEventArgsS.SwitchValue == SwitchEventType.Press)
                {
                    // TapInput returns null when the interval is out of range or breaks the
                    // running average, so a rejected tap replaces the stored tempo with null.
                    _mPreviousTempoEvent = _mTempoTapTimer.TapInput();
                }
                // Press and On both light the LED and forward any stored tempo. An On event does
                // not tap the timer, so it sends whatever the last press stored.
                if (switchValueEventArgsS.SwitchValue == SwitchEventType.Press ||
                    switchValueEventArgsS.SwitchValue == SwitchEventType.On)
                {
                    // show positive feedback to the user that the switch was pressed
                    SendToDisplays(LedValueEventArgs.On);
                    var tempoReportingData = _mPreviousTempoEvent;
                    if (tempoReportingData != null)
                    {
                        // if a valid tempo could be calculated
                        _mHelperCtrl.Send(tempoReportingData);
                    }
                }
                if (switchValueEventArgsS.SwitchValue == SwitchEventType.Release ||
                    switchValueEventArgsS.SwitchValue == SwitchEventType.Off)
                {
                    // hide positive feedback to the user that the switch was pressed
                    SendToDisplays(LedValueEventArgs.Off);
                    // Because the tempo is cleared here, a later On with no new press sends
                    // nothing.
                    _mPreviousTempoEvent = null;
                }
            }
        }
    }
}
