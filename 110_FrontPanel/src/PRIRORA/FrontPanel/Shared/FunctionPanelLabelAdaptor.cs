/*
 * Builds the controls and functions behind one function-panel strip: title, encoder with press and
 * touch, switches with matching labels, and an optional encoder-press label control and fader
 * backstop, each control named as the given prefix plus a fixed suffix. Label functions merge a
 * driver control's prepare data with the values shown on a driven control and send string lists to
 * displays. The title function shows the title control's value and overlays the encoder's value
 * for one second after each encoder edit or while the local surface id is in its TouchedBy list.
 * Option flags read in the constructor decide the optional parts, and Id properties expose every
 * identifier.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;

using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.DisplayUtils.DisplayStrings;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using Options;

namespace PRIRORA.FrontPanel.Shared
{
    /// <summary>
    /// Holds every control and function for the life of the instance; all are created once in the
    /// constructor and never replaced, since every field is readonly.
    /// </summary>
    public class FunctionPanelLabelAdaptor
    {
        /// <summary>
        /// Controls are created first because the functions below subscribe to them; all use the
        /// given regularity and regular with index 0.
        /// </summary>
        public FunctionPanelLabelAdaptor(string functionAndControlNamePrefix, AssignerRegularity regularity, int regular)
        {
            // With prefix "Strip1." this control is named "Strip1.FPAdaptor.Title"; every other
            // control follows the same prefix-plus-suffix rule.
            _titleDisplayControl = new EventAssignerControl(functionAndControlNamePrefix + TitleNameSuffix, regularity, regular, 0);
            _topLeftSwitchDisplayControl = new EventAssignerControl(functionAndControlNamePrefix + TopLeftSwitchNameSuffix, regularity, regular, 0);
            _topLeftLabelDisplayControl = new EventAssignerControl(functionAndControlNamePrefix + TopLeftLabelNameSuffix, regularity, regular, 0);
            _encoderDisplayControl = new EventAssignerControl(functionAndControlNamePrefix + EncoderNameSuffix, regularity, regular, 0);
            _encoderPressDisplayControl = new EventAssignerControl(functionAndControlNamePrefix + EncoderPressNameSuffix, regularity, regular, 0);
            _encoderLabelDisplayControl = new EventAssignerControl(functionAndControlNamePrefix + EncoderLabelNameSuffix, regularity, regular, 0);
            // Without this option the encoder-press label control stays null and its label
            // function is built from the name alone.
            if (Options.Options.HasFunctionPanelGroupEncoderPressLabels)
            {
                _encoderPressLabelDisplayControl = new EventAssignerControl(functionAndControlNamePrefix + EncoderPressLabelNameSuffix, regularity, regular, 0);
            }
            // Without this option both the backstop control and its function stay null.
            if (Options.Options.HasBackstopPfl)
            {
                _backstopDisplayControl = new EventAssignerControl(functionAndControlNamePrefix + FaderBackstopNameSuffix, regularity, regular, 0);
            }
            _bottomLeftSwitchDisplayControl = new EventAssignerControl(functionAndControlNamePrefix + BottomLeftSwitchNameSuffix, regularity, regular, 0);
            _bottomLeftLabelDisplayControl = new EventAssignerControl(functionAndControlNamePrefix + BottomLeftLabelNameSuffix, regularity, regular, 0);
            _bottomRightSwitchDisplayControl = new EventAssignerControl(functionAndControlNamePrefix + BottomRightSwitchNameSuffix, regularity, regular, 0);
            _bottomRightLabelDisplayControl = new EventAssignerControl(functionAndControlNamePrefix + BottomRightLabelNameSuffix, regularity, regular, 0);

            // The title control is the driver whose value the title shows, and the encoder control
            // is the driven one whose value can temporarily replace it.
            _titleDisplayFunction = new TitleDisplayFunction(_titleDisplayControl, _encoderDisplayControl);
            _topLeftSwitchDisplayFunction = new StraightThroughFunction(_topLeftSwitchDisplayControl);
            _encoderFunction = new StraightThroughFunction(_encoderDisplayControl);
            _encoderPressFunction = new StraightThroughFunction(_encoderPressDisplayControl);
            // The touch function is built on the encoder control itself, not on a control of its
            // own.
            _encoderTouchFunction = new TouchFunction(_encoderDisplayControl);
            if (Options.Options.HasBackstopPfl)
            {
                _backstopFunction = new StraightThroughFunction(_backstopDisplayControl);
            }
            _bottomLeftSwitchDisplayFunction = new StraightThroughFunction(_bottomLeftSwitchDisplayControl);
            _bottomRightSwitchDisplayFunction = new StraightThroughFunction(_bottomRightSwitchDisplayControl);
            // Each label function takes the label control as driven display and the matching
            // switch or encoder as the driver of its legends.
            _topLeftLabelDisplayFunction = new LabelDisplayFunction(_topLeftLabelDisplayControl, _topLeftSwitchDisplayControl);
            _encoderLabelDisplayFunction = new LabelDisplayFunction(_encoderLabelDisplayControl, _encoderDisplayControl);
            // When no press-label control exists, the function gets the same name but a null
            // driven control, so it subscribes only to encoder-press prepare changes and shows
            // that prepare's legends, or no labels before the first one.
            _encoderPressLabelDisplayFunction = _encoderPressLabelDisplayControl != null ?
                new LabelDisplayFunction(_encoderPressLabelDisplayControl, _encoderPressDisplayControl) :
                new LabelDisplayFunction(functionAndControlNamePrefix + EncoderPressLabelNameSuffix, regularity, regular, 0, null, _encoderPressDisplayControl);
            _bottomLeftLabelDisplayFunction = new LabelDisplayFunction(_bottomLeftLabelDisplayControl, _bottomLeftSwitchDisplayControl);
            _bottomRightLabelDisplayFunction = new LabelDisplayFunction(_bottomRightLabelDisplayControl, _bottomRightSwitchDisplayControl);
        }

        /// <summary>
        /// Shared by all label functions to report values of unsupported types.
        /// </summary>
        private static readonly SeverityTraceSource _trace = new SeverityTraceSource("FunctionPanelLabelAdaptor");

        public const string TitleNameSuffix = "FPAdaptor.Title";
        public const string TopLeftSwitchNameSuffix = "FPAdaptor.TopLeftSwitch";
        public const string TopLeftLabelNameSuffix = "FPAdaptor.TopLeftLabel";
        public const string EncoderNameSuffix = "FPAdaptor.Encoder";
        /// <summary>
        /// Appended by TouchFunction to its driver control's name.
        /// </summary>
        private const string TouchNameSuffix = ".Touch";
        /// <summary>
        /// Equals EncoderNameSuffix followed by TouchNameSuffix, the name TouchFunction builds when
        /// the encoder control's Id.Name is the prefix plus EncoderNameSuffix.
        /// </summary>
        public const string EncoderTouchNameSuffix = "FPAdaptor.Encoder.Touch";
        public const string EncoderPressNameSuffix = "FPAdaptor.EncoderPress";
        public const string EncoderLabelNameSuffix = "FPAdaptor.EncoderLabel";
        public const string EncoderPressLabelNameSuffix = "FPAdaptor.EncoderPressLabel";
        public const string FaderBackstopNameSuffix = "FPAdaptor.FaderBackstop";
        public const string BottomLeftSwitchNameSuffix = "FPAdaptor.BottomLeftSwitch";
        public const string BottomLeftLabelNameSuffix = "FPAdaptor.BottomLeftLabel";
        public const string BottomRightSwitchNameSuffix = "FPAdaptor.BottomRightSwitch";
        public const string BottomRightLabelNameSuffix = "FPAdaptor.BottomRightLabel";

        private readonly EventAssignerControl _titleDisplayControl;
        private readonly EventAssignerControl _topLeftSwitchDisplayControl;
        private readonly EventAssignerControl _topLeftLabelDisplayControl;
        private readonly EventAssignerControl _encoderDisplayControl;
        private readonly EventAssignerControl _encoderPressDisplayControl;
        private readonly EventAssignerControl _encoderLabelDisplayControl;
        /// <summary>
        /// Null unless HasFunctionPanelGroupEncoderPressLabels was set at construction.
        /// </summary>
        private readonly EventAssignerControl _encoderPressLabelDisplayControl;
        /// <summary>
        /// Null unless HasBackstopPfl was set at construction.
        /// </summary>
        private readonly EventAssignerControl _backstopDisplayControl;
        private readonly EventAssignerControl _bottomLeftSwitchDisplayControl;
        private readonly EventAssignerControl _bottomLeftLabelDisplayControl;
        private readonly EventAssignerControl _bottomRightSwitchDisplayControl;
        private readonly EventAssignerControl _bottomRightLabelDisplayControl;

        private readonly TitleDisplayFunction _titleDisplayFunction;
        private readonly StraightThroughFunction _topLeftSwitchDisplayFunction;
        private readonly LabelDisplayFunction _topLeftLabelDisplayFunction;
        private readonly StraightThroughFunction _encoderFunction;
        private readonly StraightThroughFunction _encoderPressFunction;
        private readonly TouchFunction _encoderTouchFunction;
        private readonly LabelDisplayFunction _encoderLabelDisplayFunction;
        private readonly LabelDisplayFunction _encoderPressLabelDisplayFunction;
        private readonly StraightThroughFunction _backstopFunction;
        private readonly StraightThroughFunction _bottomLeftSwitchDisplayFunction;
        private readonly LabelDisplayFunction _bottomLeftLabelDisplayFunction;
        private readonly StraightThroughFunction _bottomRightSwitchDisplayFunction;
        private readonly LabelDisplayFunction _bottomRightLabelDisplayFunction;

        /// <summary>
        /// Function ids are read from the functions created in the constructor.
        /// </summary>
        public FunctionId TitleFunctionId => _titleDisplayFunction.Id;

        public FunctionId TopLeftSwitchFunctionId => _topLeftSwitchDisplayFunction.Id;

        public FunctionId TopLeftLabelFunctionId => _topLeftLabelDisplayFunction.Id;

        public FunctionId EncoderFunctionId => _encoderFunction.Id;

        public FunctionId EncoderPressFunctionId => _encoderPressFunction.Id;

        public FunctionId EncoderTouchFunctionId => _encoderTouchFunction.Id;

        public FunctionId EncoderLabelFunctionId => _encoderLabelDisplayFunction.Id;

        /// <summary>
        /// Always available, since a label function is built whether or not the press-label control
        /// exists.
        /// </summary>
        public FunctionId EncoderPressLabelFunctionId => _encoderPressLabelDisplayFunction.Id;

        /// <summary>
        /// Requires HasBackstopPfl to have been set at construction; otherwise the function field
        /// is null.
        /// </summary>
        public FunctionId FaderBackstopFunctionId => _backstopFunction.Id;

        public FunctionId BottomLeftSwitchFunctionId => _bottomLeftSwitchDisplayFunction.Id;

        public FunctionId BottomLeftLabelFunctionId => _bottomLeftLabelDisplayFunction.Id;

        public FunctionId BottomRightSwitchFunctionId => _bottomRightSwitchDisplayFunction.Id;

        public FunctionId BottomRightLabelFunctionId => _bottomRightLabelDisplayFunction.Id;

        public ControlId TitleControlId => _titleDisplayControl.Id;

        public ControlId TopLeftSwitchControlId => _topLeftSwitchDisplayControl.Id;

        public ControlId TopLeftLabelControlId => _topLeftLabelDisplayControl.Id;

        public ControlId EncoderControlId => _encoderDisplayControl.Id;

        public ControlId EncoderPressControlId => _encoderPressDisplayControl.Id;

        public ControlId EncoderLabelControlId => _encoderLabelDisplayControl.Id;

        /// <summary>
        /// Unlike EncoderPressLabelFunctionId, this requires
        /// HasFunctionPanelGroupEncoderPressLabels at construction; otherwise the control field is
        /// null.
        /// </summary>
        public ControlId EncoderPressLabelControlId => _encoderPressLabelDisplayControl.Id;

        /// <summary>
        /// Requires HasBackstopPfl at construction; otherwise the control field is null.
        /// </summary>
        public ControlId FaderBackstopControlId => _backstopDisplayControl.Id;

        public ControlId BottomLeftSwitchControlId => _bottomLeftSwitchDisplayControl.Id;

        public ControlId BottomLeftLabelControlId => _bottomLeftLabelDisplayControl.Id;

        public ControlId BottomRightSwitchControlId => _bottomRightSwitchDisplayControl.Id;

        public ControlId BottomRightLabelControlId => _bottomRightLabelDisplayControl.Id;

        /// <summary>
        /// Read-only function that turns a driver control's legends, or a driven control's
        /// displayed value, into a label string list for its displays.
        /// </summary>
        private class LabelDisplayFunction : AssignerFunction
        {
            /// <summary>
            /// Takes name, regularity, regular and index from the driven control's Id, so the
            /// function shares that control's identity.
            /// </summary>
            public LabelDisplayFunction(EventAssignerControl drivenDisplayControl, EventAssignerControl driverControl) :
                this(
                    drivenDisplayControl.Id.Name, 
                    drivenDisplayControl.Id.Regularity, 
                    drivenDisplayControl.Id.Regular, 
                    drivenDisplayControl.Id.Index, 
                    drivenDisplayControl, 
                    driverControl)
            {
            }

            /// <summary>
            /// Starts as a string-list display with an empty list and valid output; input is marked
            /// invalid and Input ignores values.
            /// </summary>
            public LabelDisplayFunction(string drivenDisplayFunctionName, AssignerRegularity regularity, int regular, int index, EventAssignerControl drivenDisplayControl, EventAssignerControl driverControl)
                : base(drivenDisplayFunctionName, regularity, regular, index, DisplayAs.DisplayAsStringList, new StringListValueEventArgs(), InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
            {
                // Registers the same single legend on every label function.
                AddLegends(Labels);

                // A null driven control leaves the function with legends only, since neither an
                // output prepare nor a value can ever arrive.
                if (drivenDisplayControl != null)
                {
                    drivenDisplayControl.PrepareChanged += OnDrivenDisplayControlPrepareChanged;
                    drivenDisplayControl.DisplayChanged += OnDrivenDisplayControlDisplayChanged; 
                }
                
                // The driver control is required; passing null throws here.
                driverControl.PrepareChanged += OnDriverControlPrepareChanged;
            }

            /// <summary>
            /// Shared reply meaning no labels: valid input with a null list.
            /// </summary>
            private static readonly FunctionLabelStringListValueEventArgs NoLabels = new FunctionLabelStringListValueEventArgs(InputValidity.InputValid, null);
            private static readonly string[] Labels = new[] { "FPLabel" };

            /// <summary>
            /// Chooses the output from the three cached event args: a valid output prepare means
            /// the driven value is shown, otherwise the driver's legends are shown, otherwise
            /// nothing.
            /// </summary>
            private void SendDisplayValue()
            {
                // Fields are read once into locals so every check and use in this call sees the
                // same references.
                var outputPrepare = _outputPrepare;
                var value = _value;
                var labelPrepare = _labelsPrepare;
                if (outputPrepare != null && 
                    outputPrepare.OutputValid == OutputValidity.OutputValid)
                {
                    SetBaseColour(outputPrepare.BaseColour, true);

                    // Label validity comes from the driver's prepare, defaulting to valid before
                    // any has arrived.
                    var labelInput = labelPrepare?.InputValid ?? InputValidity.InputValid;
                    // With a valid output but no value yet, only the colour is set and nothing is
                    // sent.
                    if (value != null)
                    {
                        var stringList = value as StringListValueEventArgs;
                        if (stringList != null)
                        {
                            // For example, a driven value holding two strings is sent as a
                            // two-item label list with the driver's validity.
                            SendToDisplays(new FunctionLabelStringListValueEventArgs(labelInput, stringList.StringListValue));
                            return;
                        }

                        var text = value as TextValueEventArgs;
                        if (text != null)
                        {
                            var txtValue = text.TxtValue;
                            // A single text value becomes a one-item list, so displays receive the
                            // same type either way.
                            SendToDisplays(new FunctionLabelStringListValueEventArgs(labelInput, new List<string>{txtValue}));
                            return;
                        }

                        // Any other value type is logged as an error and cleared from the
                        // displays.
                        _trace.TraceEvent(TraceEventType.Error, 0, "LabelFunction.UpdateDisplay received unsupported label value {0}", value);

                        SendToDisplays(NoLabels);
                        return;
                    }
                }
                else
                {
                    // With no valid output, the driver's prepare decides colour, validity and
                    // legends; null legends give a null list.
                    if (labelPrepare != null)
                    {
                        SetBaseColour(labelPrepare.BaseColour, true);

                        var labelInput = labelPrepare.InputValid;
                        var labels = labelPrepare.Legends;

                        SendToDisplays(new FunctionLabelStringListValueEventArgs(labelInput, labels?.ToList()));
                    }
                    else
                    {
                        // Before any driver prepare, the colour is reset and labels are cleared.
                        SetBaseColour(LedColourType.NotSet, true);
                        SendToDisplays(NoLabels);
                    }
                }
            }

            /// <summary>
            /// Last prepare from the driver control; supplies legends, label validity and, without
            /// a valid output, the colour.
            /// </summary>
            private PrepareEventArgs _labelsPrepare;
            private void OnDriverControlPrepareChanged(object sender, PrepareEventArgs e)
            {
                _labelsPrepare = e;
                SendDisplayValue();
            }

            /// <summary>
            /// Last value shown on the driven control; cleared when its output turns invalid.
            /// </summary>
            private ValueEventArgs _value;
            private void OnDrivenDisplayControlDisplayChanged(object sender, ValueEventArgs e)
            {
                _value = e;
                SendDisplayValue();
            }

            private PrepareEventArgs _outputPrepare;
            private void OnDrivenDisplayControlPrepareChanged(object sender, PrepareEventArgs e)
            {
                _outputPrepare = e;
                // Dropping the value stops stale text from reappearing when the output becomes
                // valid again; until a new value arrives only the colour is refreshed.
                if (e.OutputValid != OutputValidity.OutputValid)
                {
                    _value = null;
                }
                SendDisplayValue();
            }

            /// <summary>
            /// Values sent to this function are discarded.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                //read only
            }
        }

        /// <summary>
        /// Keeps two sets of cached args: the driver's, shown normally, and the driven control's,
        /// shown as a temporary overlay under a lock shared with the timer.
        /// </summary>
        private class TitleDisplayFunction : AssignerFunction
        {
            /// <summary>
            /// Named after the driver control, so it shares the title control's identity; it starts
            /// with an empty text value.
            /// </summary>
            public TitleDisplayFunction(EventAssignerControl driverControl, EventAssignerControl drivenDisplayControl) : 
                base(
                    driverControl.Id.Name, 
                    driverControl.Id.Regularity, 
                    driverControl.Id.Regular, 
                    driverControl.Id.Index, 
                    DisplayAs.DisplayAsString,
                    new TextValueEventArgs(string.Empty), 
                    InputValidity.InputInvalid, 
                    OutputValidity.OutputValid, 
                    DisplayUnits.DisplayUnitsUnknown, 
                    LedColourType.NotSet, 
                    true)
            {
                // Subscribes to surface-id changes and reads the id once now, so touch checks work
                // before the first change.
                NetworkConnectionManagerLib.NetworkConnectionManager.Instance.SurfaceIdChanged += OnSurfaceIdChanged;
                OnSurfaceIdChanged(null, null);
                
                AddLegends(Labels);

                // One string generator per control, used for the normal title text and for the
                // overlay text respectively.
                _driverDisplayString = new ValueDisplayStringGenerator(driverControl, true);
                _drivenDisplayString = new ValueDisplayStringGenerator(drivenDisplayControl, false);
                
                driverControl.PrepareChanged += OnDriverControlPrepareChanged;
                driverControl.DisplayChanged += OnDriverControlDisplayChanged;
                drivenDisplayControl.PrepareChanged += OnDrivenDisplayControlPrepareChanged;
                drivenDisplayControl.DisplayChanged += OnDrivenDisplayControlDisplayChanged;

                // One-shot timer: it elapses once, ShowEditDurationMilliseconds after its last
                // start, and ends the overlay.
                _momentaryOnMonoTimer = new Timer { Interval = ShowEditDurationMilliseconds, AutoReset = false };
                _momentaryOnMonoTimer.Elapsed += OnMonoTimerExpired;

            }

            private static readonly string[] Labels =
                new[] { "FPTitle" };
            /// <summary>
            /// Called once on construction and thereafter each time the application user's SurfaceId changes.
            /// </summary>
            private void OnSurfaceIdChanged(object sender = null, EventArgs e = null)
            {
                // May store null, which disables the touch test in RegisterMiniDisplays.
                _mySurfaceId = NetworkConnectionManagerLib.NetworkConnectionManager.Instance.GetSurfaceId();
            }

            /// <summary>
            /// Runs on a timer thread, so it takes the same lock as the driven-control handlers.
            /// </summary>
            private void OnMonoTimerExpired(object sender, ElapsedEventArgs e)
            {
                lock (_monoTimerLock)
                {
                    // The timer is one-shot, so it is enabled here only if a newer edit restarted it.
                    if (_momentaryOnMonoTimer.Enabled)
                    {
                        return;
                    }
                    // Re-evaluates as TimerExpired, which no longer counts as an edit, so the
                    // overlay stays only while the local surface id is in TouchedBy; otherwise
                    // DriveMiniDisplays redraws the normal title.
                    RegisterMiniDisplays(TypesOfChange.TimerExpired);
                }
            }

            /// <summary>
            /// Draws the normal title text; an invalid or missing prepare, or no value yet, blanks
            /// the display with an empty string.
            /// </summary>
            private void DriveMiniDisplays()
            {
                var prepareEventArgs = _outputPrepare;
                var valueEventArgs = _value;
                if (prepareEventArgs != null && prepareEventArgs.OutputValid == OutputValidity.OutputValid && valueEventArgs != null)
                {
                    var displayText = _driverDisplayString.BuildValueDisplayString(valueEventArgs, prepareEventArgs);
                    var vds = displayText as NameValueDisplayText;
                    // Name-value texts use their long name with format component; any other
                    // display text falls back to ToString.
                    var text = vds != null ? vds.LongNameWithFormatComponent : displayText.ToString();
                    SendToDisplays(new TextValueEventArgs(text));
                }
                else
                {
                    SendToDisplays(new TextValueEventArgs(string.Empty));
                }
            }

            /// <summary>
            /// Decides between the overlay and the normal title: the overlay needs a valid driven
            /// prepare and a value, plus a touch by this surface, an edit, or a still-running
            /// timer.
            /// </summary>
            private void RegisterMiniDisplays(TypesOfChange typesOfChange)
            {
                if (typesOfChange == TypesOfChange.TimerExpired)
                {
                    _momentaryOnMonoTimer.Stop();
                }

                // Every caller holds _monoTimerLock, so these fields and the timer state cannot
                // change during this call.
                var outputPrepare = _montiorValidPrepare;
                var value = _monitorValue;
                var showMonitor = false;
                if (value != null && 
                    outputPrepare != null &&
                    outputPrepare.OutputValid == OutputValidity.OutputValid)
                {
                    var touchers = outputPrepare.TouchedBy;
                    // Example: an edit at 0 ms shows the overlay and starts the timer; a validity
                    // change at 500 ms keeps it because the timer is still enabled; expiry at 1000
                    // ms restores the title unless this surface is touching.
                    if (
                        (_mySurfaceId != null && touchers != null && touchers.Contains((short) _mySurfaceId.Value)) ||
                        typesOfChange == TypesOfChange.EditsChange || _momentaryOnMonoTimer.Enabled
                       )
                    {
                        showMonitor = true;
                    }
                }
                if (showMonitor)
                {
                    var monodisplayText = _drivenDisplayString.FullDisplayString(value, outputPrepare);
                    // An empty overlay string sends nothing and leaves the timer alone, so the
                    // previous display stays.
                    if (!string.IsNullOrEmpty(monodisplayText))
                    {
                        if (typesOfChange == TypesOfChange.EditsChange)
                        {
                            // Stopping before starting restarts the full countdown, so a run of
                            // edits keeps the overlay until one second after the last one.
                            _momentaryOnMonoTimer.Stop();
                        }

                        // Overlay text is sent as TempTextValueEventArgs rather than the
                        // TextValueEventArgs used for the normal title.
                        SendToDisplays(new TempTextValueEventArgs(monodisplayText));
                        if (typesOfChange == TypesOfChange.EditsChange)
                        {
                            _momentaryOnMonoTimer.Start();
                        }
                    }
                }
                else
                {
                    DriveMiniDisplays();
                }
            }

            private PrepareEventArgs _outputPrepare;
            private void OnDriverControlPrepareChanged(object sender, PrepareEventArgs e)
            {
                _outputPrepare = e;
                SetBaseColour(e.BaseColour, true);
                // Only an invalid output clears and redraws, without taking the lock and replacing
                // any overlay; a valid prepare alone changes just the colour, and the text follows
                // with the next value.
                if (e.OutputValid != OutputValidity.OutputValid)
                {
                    _value = null;
                    DriveMiniDisplays();
                }
            }

            private ValueEventArgs _value;
            private void OnDriverControlDisplayChanged(object sender, ValueEventArgs e)
            {
                _value = e;
                // Each new driver value redraws the normal title directly, replacing any overlay
                // currently shown.
                DriveMiniDisplays();
            }


            private PrepareEventArgs _montiorValidPrepare;
            private void OnDrivenDisplayControlPrepareChanged(object sender, PrepareEventArgs e)
            {
                // The lock orders this with timer expiry so the timer's Enabled check and restart
                // happen as one step.
                lock (_monoTimerLock)
                {
                    _montiorValidPrepare = e;
                    RegisterMiniDisplays(TypesOfChange.ValidChange);
                }
            }

            private ValueEventArgs _monitorValue;
            private void OnDrivenDisplayControlDisplayChanged(object sender, ValueEventArgs e)
            {
                lock (_monoTimerLock)
                {
                    _monitorValue = e;
                    // Only value changes count as edits and restart the overlay timer.
                    RegisterMiniDisplays(TypesOfChange.EditsChange);
                }
            }

            /// <summary>
            /// Only EditsChange starts the overlay timer; the other two only re-evaluate whether
            /// the overlay should stay.
            /// </summary>
            private enum TypesOfChange
            {
                //  This monitor channel's Valid Change
                ValidChange,  
                
                //  This monitor channel's Value Change
                EditsChange,    
                
                //  The momentary display period has run out
                TimerExpired,  
            }

            private readonly ValueDisplayStringGenerator _driverDisplayString;
            private readonly ValueDisplayStringGenerator _drivenDisplayString;
            private readonly Timer _momentaryOnMonoTimer;
            /// <summary>
            /// Guards the monitor fields and the timer's stop, start and enabled checks across
            /// event and timer threads.
            /// </summary>
            private readonly object _monoTimerLock = new object();
            /// <summary>
            /// Overlay duration after the last edit: 1000 ms, one second.
            /// </summary>
            private const double ShowEditDurationMilliseconds = 1000;
            /// <summary>
            /// Null while no surface id is known; then touches never keep the overlay.
            /// </summary>
            private SurfaceId? _mySurfaceId;

            protected override void Input(ValueEventArgs e)
            {
                //read only
            }
        }

        /// <summary>
        /// Switch-style function on the encoder control whose name is the driver's name plus
        /// TouchNameSuffix; it starts with no value, valid input and invalid output.
        /// </summary>
        private class TouchFunction : AssignerFunction
        {
            public TouchFunction(AssignableControl driverControl) : 
                base(
                    driverControl.Id.Name + TouchNameSuffix, 
                    driverControl.Id.Regularity, 
                    driverControl.Id.Regular, 
                    driverControl.Id.Index, 
                    DisplayAs.DisplayAsSwitch, 
                    null, 
                    InputValidity.InputValid, 
                    OutputValidity.OutputInvalid, 
                    DisplayUnits.DisplayUnitsUnknown, 
                    LedColourType.NotSet, 
                    true)
            {
            }

            /// <summary>
            /// Incoming touch values are discarded by this override.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                //read only
            }
        }
    }
}
