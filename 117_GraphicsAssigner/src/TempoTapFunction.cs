using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

/// <summary>
/// This function provides tempo tap capability.
/// Tapping repeatedly learns a period that is sent to the original function.
/// To work properly this function must be assigned to a button that repeats
/// discretely on press and release
/// </summary>
public class TempoTapFunction : AssignerFunction {
    /// <summary>
    /// Out terminal for sending learnt Period 
    /// </summary>
    private readonly AutoEventAssignerControl _helperControl;

    /// <summary>
    /// Tapping machine
    /// </summary>
    private readonly TempoTapTimer _tapTimer;

    /// <summary>
    /// Message to send to _helperControl
    /// </summary>
    private RealValueEventArgs _learntPeriod;

    public TempoTapFunction(string name, AssignerRegularity regularity, int regular, int index, string[] legends, string originalFunctionName, AssignerFunctionLocation originalFunctionLocation)
        : base (name, regularity, regular, index, DisplayAs.TwoStateLed, LedValueEventArgs.Off, InputValidity.Disabled, OutputValidity.Disabled, DisplayUnits.Hex, LedColourType.Yellow, true) {
        AddLegends(legends);
        _tapTimer = new TempoTapTimer();

        // Helper output control that forwards the learnt period to the original function.
        _helperControl = new AutoEventAssignerControl(name + "_HelperCtrl", AssignerRegularity.GraphicsDisplay, 0, 0);
        _helperControl.PrepareChanged += OnHelperPrepareChanged;

        Assigner.TheAssigner.AssignByName(_helperControl, originalFunctionName, regularity, regular, index, originalFunctionLocation);
    }

    /// <summary>
    /// Mirrors the original function's validity and colour, so the tap button is usable only while
    /// the target accepts input.
    /// </summary>
    private void OnHelperPrepareChanged(object sender, PrepareEventArgs e) {
        SetBaseColour(e.BaseColour);
        if (e.InputValid == InputValidity.Unvalidated) {
            SetInputValidity(InputValidity.Unvalidated);
            SetOutputValidity(OutputValidity.Unvalidated);
        }
        else {
            SetInputValidity(InputValidity.Disabled);
            SetOutputValidity(OutputValidity.Disabled);
        }

        var rpea = e as RealPrepareEventArgs;
        if (rpea != null) {
            // Only real-valued prepares reach the timer, as the data it needs for learning the
            // period.
            _tapTimer.HandlePrepareData(rpea);
        }
    }

    /// <summary>
    /// This is the function implementation
    /// </summary>
    /// <param name="e"></param>
    protected override void Input(ValueEventArgs e) {
        var value = e as SwitchValueEventArgs;
        if (value == null) return;

        switch (value.SwitchValue) {
            // Press records a tap, and the resulting period may be null until enough taps have
            // been made.
            case SwitchEventType.Press:
                _learntPeriod = _tapTimer.TapInput();
                break;
            case SwitchEventType.On:
                SendToDisplays(LedValueEventArgs.On);
                if (_learntPeriod != null) {
                    // The period is sent on On, after the press, so each tap that produced a
                    // period sends it once.
                    _helperControl.Send(_learntPeriod);
                }
                break;
            case SwitchEventType.Off:
                SendToDisplays(LedValueEventArgs.Off);
                // Clearing it on Off stops a stale period from being resent on the next On when
                // the following press gives no period.
                _learntPeriod = null;
                break;
        }
    }
}
