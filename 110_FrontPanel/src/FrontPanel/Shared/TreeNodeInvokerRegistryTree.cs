/*
 * Builds, for one front panel, the assigner controls and functions of a function-panel strip and
 * exposes their function and control ids. The strip has a title, a top-left switch and label, an
 * encoder with press, touch and labels, an optional fader backstop, and bottom switches and
 * labels. Each control name is the panel id followed by a fixed suffix constant, and each function
 * wraps one or two of those controls. Forwarding functions relay prepare, display and disconnect
 * events from their control and send surface input back to it. Label functions combine a label
 * control with the prepare data of its source control, and the title function shows a default
 * label overlaid by temporary value text that reverts on a timer. Two option flags decide whether
 * the encoder-press-label and backstop controls exist, and FunctionControlPair gives the same
 * forwarding link for any function id and control id pair.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.DisplayUtils;

namespace FrontPanel.Shared
{
    /// <summary>
    /// This class provides access to the 'public ID's for the assigners/controls 
    /// implemented in the FunctionPanelAdaptor (SlimDX) class in the WindowsFrontPanel project.
    /// </summary>
    public partial class FunctionPanelAdaptorIds
    {
        /// <summary>
        /// The title function is the only function built from two non-label controls, the title
        /// control and the encoder control.
        /// </summary>
        private readonly FunctionPanelAdaptorIds.TitleFunction titleFunction;
        private readonly ForwardingFunction topLeftSwitchFunction;
        private readonly FunctionPanelAdaptorIds.LabelFunction topLeftLabelFunction;

        /// <summary>
        /// Forwarding functions for the encoder turn and encoder press, each relaying events from
        /// its own control.
        /// </summary>
        private readonly ForwardingFunction encoderFunction;
        private readonly ForwardingFunction encoderPressFunction;

        /// <summary>
        /// The touch function is built from the encoder control rather than a separate control, so
        /// there is an encoder touch function id but no matching control field.
        /// </summary>
        private readonly FunctionPanelAdaptorIds.TouchFunction encoderTouchFunction;
        private readonly FunctionPanelAdaptorIds.LabelFunction encoderLabelFunction;
        /// <summary>
        /// Assigned whichever way the encoder-press-label option is set: from a real label control,
        /// or from the composed name alone when that control was not created.
        /// </summary>
        private readonly FunctionPanelAdaptorIds.LabelFunction encoderPressLabelFunction;
        /// <summary>
        /// Only assigned when the backstop PFL option is set; otherwise it stays null.
        /// </summary>
        private readonly ForwardingFunction faderBackstopFunction;

        private readonly ForwardingFunction bottomLeftSwitchFunction;
        private readonly FunctionPanelAdaptorIds.LabelFunction bottomLeftLabelFunction;
        private readonly ForwardingFunction bottomRightSwitchFunction;

        private readonly FunctionPanelAdaptorIds.LabelFunction bottomRightLabelFunction;

        /// <summary>
        /// Suffixes for the names of the controls and functions. The constructor prepends the
        /// front-panel id, so a prefix "P1." turns the title into "P1.FPAdaptor.Title".
        /// </summary>
        public const string TitleId = "FPAdaptor.Title";
        public const string TopLeftSwitchId = "FPAdaptor.TopLeftSwitch";
        public const string TopLeftLabelId = "FPAdaptor.TopLeftLabel";
        public const string EncoderId = "FPAdaptor.Encoder";

        /// <summary>
        /// Shared with TouchFunction, which appends it to its control's name. Built from the
        /// encoder control, the touch function is named prefix + EncoderTouchId, e.g.
        /// "P1.FPAdaptor.Encoder.Touch".
        /// </summary>
        private const string TouchSuffix = ".Touch";

        public const string EncoderTouchId = EncoderId + TouchSuffix;
        public const string EncoderPressId = "FPAdaptor.EncoderPress";
        public const string EncoderLabelId = "FPAdaptor.EncoderLabel";
        public const string EncoderPressLabelId = "FPAdaptor.EncoderPressLabel";
        public const string FaderBackstopId = "FPAdaptor.FaderBackstop";
        public const string BottomLeftSwitchId = "FPAdaptor.BottomLeftSwitch";
        public const string BottomLeftLabelId = "FPAdaptor.BottomLeftLabel";
        public const string BottomRightSwitchId = "FPAdaptor.BottomRightSwitch";
        public const string BottomRightLabelId = "FPAdaptor.BottomRightLabel";

        /// <summary>
        /// One event control per id. encoderPressLabelControl and faderBackstopControl stay null
        /// when their option flags are off.
        /// </summary>
        private readonly PRIRORA.AssignerLib.EventAssignerControl titleControl;
        private readonly PRIRORA.AssignerLib.EventAssignerControl topLeftSwitchControl;
        private readonly PRIRORA.AssignerLib.EventAssignerControl topLeftLabelControl;
        private readonly PRIRORA.AssignerLib.EventAssignerControl encoderControl;
        private readonly PRIRORA.AssignerLib.EventAssignerControl encoderPressControl;
        private readonly PRIRORA.AssignerLib.EventAssignerControl encoderLabelControl;
        private readonly PRIRORA.AssignerLib.EventAssignerControl encoderPressLabelControl;
        private readonly PRIRORA.AssignerLib.EventAssignerControl faderBackstopControl;
        private readonly PRIRORA.AssignerLib.EventAssignerControl bottomLeftSwitchControl;
        private readonly PRIRORA.AssignerLib.EventAssignerControl bottomLeftLabelControl;
        private readonly PRIRORA.AssignerLib.EventAssignerControl bottomRightSwitchControl;
        private readonly PRIRORA.AssignerLib.EventAssignerControl bottomRightLabelControl;


        /// <summary>
        /// Creates a new ID container class that stores string representations 
        /// of the 'public ID's for the assigners/controls of the given front-panel ID string.
        /// 
        /// IDs for functions and controls.
        /// Low-level devices send function ids, context panels send control ids.
        /// 
        /// Functions are any entities that can be addressed by commands from the front-panels (rotaries, buttons, faders etc).
        /// Controls are any entities that can receive strings or other opaque data from the front-panels (ie 'labels', 'backlights' etc).
        /// 
        /// Strings are all scoped to the front-panel for which they have been defined.
        /// </summary>
        /// <param name="frontPanelId">Prefix for all control names</param>
        /// <param name="regularity">Regularity of the created controls</param>
        /// <param name="regular">Regular value of the created controls</param>
        public FunctionPanelAdaptorIds
            (string frontPanelId, PRIRORA.NetworkTypes.AssignerRegularity regularity, int regular)
        {
            // All controls are created before any function, because every function constructor
            // takes these controls as arguments.
            titleControl = new PRIRORA.AssignerLib.EventAssignerControl
                (frontPanelId + TitleId, regularity, regular);
            topLeftSwitchControl = new PRIRORA.AssignerLib.EventAssignerControl
                (frontPanelId + TopLeftSwitchId, regularity, regular);
            topLeftLabelControl = new PRIRORA.AssignerLib.EventAssignerControl
                (frontPanelId + TopLeftLabelId, regularity, regular);
            encoderControl = new PRIRORA.AssignerLib.EventAssignerControl
                (frontPanelId + EncoderId, regularity, regular);
            encoderPressControl = new PRIRORA.AssignerLib.EventAssignerControl
                (frontPanelId + EncoderPressId, regularity, regular);
            encoderLabelControl = new PRIRORA.AssignerLib.EventAssignerControl
                (frontPanelId + EncoderLabelId, regularity, regular);
            // The encoder-press-label control only exists when the options enable group
            // encoder-press labels.
            if (Options.Options.HasFunctionPanelGroupEncoderPressLabels)
            {
                encoderPressLabelControl = new PRIRORA.AssignerLib.EventAssignerControl
                    (frontPanelId + EncoderPressLabelId, regularity, regular);
            }
            // The backstop control only exists when the options enable backstop PFL, and the
            // backstop function below checks the same flag.
            if (Options.Options.HasBackstopPfl)
            {
                faderBackstopControl = new PRIRORA.AssignerLib.EventAssignerControl
                    (frontPanelId + FaderBackstopId, regularity, regular);
            }
            bottomLeftSwitchControl = new PRIRORA.AssignerLib.EventAssignerControl
                (frontPanelId + BottomLeftSwitchId, regularity, regular);
            bottomLeftLabelControl = new PRIRORA.AssignerLib.EventAssignerControl
                (frontPanelId + BottomLeftLabelId, regularity, regular);
            bottomRightSwitchControl = new PRIRORA.AssignerLib.EventAssignerControl
                (frontPanelId + BottomRightSwitchId, regularity, regular);
            bottomRightLabelControl = new PRIRORA.AssignerLib.EventAssignerControl
                (frontPanelId + BottomRightLabelId, regularity, regular);

            // Functions are built from the controls above. Each control's name, regularity and
            // regular value carry over into the function's id.
            titleFunction = new TitleFunction(titleControl, encoderControl);
            topLeftSwitchFunction = new ForwardingFunction(topLeftSwitchControl);

            encoderFunction = new ForwardingFunction(encoderControl);
            encoderPressFunction = new ForwardingFunction(encoderPressControl);
            // The touch function takes its name and its regularity, regular value and index from
            // the encoder control. Only the ".Touch" suffix tells it apart from the encoder
            // function.
            encoderTouchFunction = new FunctionPanelAdaptorIds.TouchFunction(encoderControl);

            // Guarded by the same flag as the control, so a function is never built around a null
            // control.
            if (Options.Options.HasBackstopPfl)
            {
                faderBackstopFunction = new ForwardingFunction(faderBackstopControl);
            }
            bottomLeftSwitchFunction = new ForwardingFunction(bottomLeftSwitchControl);
            bottomRightSwitchFunction = new ForwardingFunction(bottomRightSwitchControl);

            // Each label function pairs a label control with the switch or encoder it describes.
            // That source's prepare data supplies the colour and legends whenever the label has no
            // valid prepare of its own.
            topLeftLabelFunction = new FunctionPanelAdaptorIds.LabelFunction(topLeftLabelControl, topLeftSwitchControl);
            encoderLabelFunction = new FunctionPanelAdaptorIds.LabelFunction(encoderLabelControl, encoderControl);
            // Without a label control, the function is built from the composed name, the
            // regularity and regular values, index 0 and a null label control. It keeps the
            // encoder-press control as its source, so EncoderPressLabelFunctionId exists with the
            // option on or off.
            encoderPressLabelFunction = this.encoderPressLabelControl != null ? new FunctionPanelAdaptorIds.LabelFunction (this.encoderPressLabelControl, this.encoderPressControl) : 
                new FunctionPanelAdaptorIds.LabelFunction(frontPanelId + EncoderPressLabelId, regularity, regular, 0, null, encoderPressControl);
            bottomLeftLabelFunction = new FunctionPanelAdaptorIds.LabelFunction(this.bottomLeftLabelControl, this.bottomLeftSwitchControl);
            bottomRightLabelFunction = new FunctionPanelAdaptorIds.LabelFunction(this.bottomRightLabelControl, this.bottomRightSwitchControl);

        }


        /// <summary>
        /// One trace source for all instances. LabelFunction writes an error to it when it receives
        /// a label value type it cannot show.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("FunctionPanelLabelAdaptor", true);

        #region IDs for Functions

        /// <summary>
        /// Each function-id property returns the Id of the function object built in the
        /// constructor.
        /// </summary>
        public FunctionId TitleFunctionId
        {
            get { return this.titleFunction.Id; }
        }

        public FunctionId TopLeftSwitchFunctionId
        {
            get { return this.topLeftSwitchFunction.Id; }
        }

        public FunctionId TopLeftLabelFunctionId
        {
            get { return this.topLeftLabelFunction.Id; }
        }

        public FunctionId EncoderFunctionId
        {
            get { return this.encoderFunction.Id; }
        }

        public FunctionId EncoderPressFunctionId
        {
            get { return this.encoderPressFunction.Id; }
        }

        public FunctionId EncoderTouchFunctionId
        {
            get { return this.encoderTouchFunction.Id; }
        }

        public FunctionId EncoderLabelFunctionId
        {
            get { return this.encoderLabelFunction.Id; }
        }

        public FunctionId EncoderPressLabelFunctionId
        {
            get { return this.encoderPressLabelFunction.Id; }
        }

        public FunctionId FaderBackstopFunctionId
        {
            get { return this.faderBackstopFunction.Id; }
        }

        public FunctionId BottomLeftSwitchFunctionId
        {
            get { return this.bottomLeftSwitchFunction.Id; }
        }

        public FunctionId BottomLeftLabelFunctionId
        {
            get { return this.bottomLeftLabelFunction.Id; }
        }

        public FunctionId BottomRightSwitchFunctionId
        {
            get { return this.bottomRightSwitchFunction.Id; }
        }

        public FunctionId BottomRightLabelFunctionId
        {
            get { return this.bottomRightLabelFunction.Id; }
        }

        #endregion

        #region IDs for Controls

        /// <summary>
        /// Each control-id property returns the Id of the control object built in the constructor.
        /// </summary>
        public ControlId TitleControlId
        {
            get { return this.titleControl.Id; }
        }

        public ControlId TopLeftSwitchControlId
        {
            get { return this.topLeftSwitchControl.Id; }
        }

        public ControlId TopLeftLabelControlId
        {
            get { return this.topLeftLabelControl.Id; }
        }

        public ControlId EncoderControlId
        {
            get { return this.encoderControl.Id; }
        }

        public ControlId EncoderPressControlId
        {
            get { return this.encoderPressControl.Id; }
        }

        public ControlId EncoderLabelControlId
        {
            get { return this.encoderLabelControl.Id; }
        }

        public ControlId EncoderPressLabelControlId
        {
            get { return this.encoderPressLabelControl.Id; }
        }

        public ControlId FaderBackstopControlId
        {
            get { return this.faderBackstopControl.Id; }
        }

        public ControlId BottomLeftSwitchControlId
        {
            get { return this.bottomLeftSwitchControl.Id; }
        }

        public ControlId BottomLeftLabelControlId
        {
            get { return this.bottomLeftLabelControl.Id; }
        }

        public ControlId BottomRightSwitchControlId
        {
            get { return this.bottomRightSwitchControl.Id; }
        }

        public ControlId BottomRightLabelControlId
        {
            get { return this.bottomRightLabelControl.Id; }
        }
        #endregion

        //-------------------------------------------------------------------------
        #region Assigner Functions Classes

        private partial class LabelFunction : PRIRORA.AssignerLib.AssignerFunction
        {
            /// <summary>
            /// Holds the latest prepare and value from the label control and the latest prepare
            /// from the source control. Every handler stores its event here and then calls
            /// UpdateDisplay, which works out the output from all three.
            /// </summary>
            private PRIRORA.NetworkTypes.PrepareEventArgs labelPrepare;
            private PRIRORA.NetworkTypes.ValueEventArgs labelValue;
            private PRIRORA.NetworkTypes.PrepareEventArgs sourcePrepare;

            /// <summary>
            /// Chains to the other constructor with the label control's id name, regularity,
            /// regular value and index. The function's id therefore matches the label control's id
            /// parts.
            /// </summary>
            public LabelFunction(
                PRIRORA.AssignerLib.EventAssignerControl labelControl,
                PRIRORA.AssignerLib.EventAssignerControl sourceControl) :
                this
                (
                    labelControl.Id.Name,
                    labelControl.Id.Regularity,
                    labelControl.Id.Regular,
                    labelControl.Id.Index,
                    labelControl,
                    sourceControl
                )
            {
            }

            /// <summary>
            /// One shared empty string list, sent whenever a label has to be cleared.
            /// </summary>
            private static readonly StringListValueEventArgs blankLabel = new StringListValueEventArgs();

            /// <summary>
            /// Copies the three fields into locals first, so each check and the later use see the
            /// same event objects. The label's own valid prepare wins; failing that the source's
            /// prepare is shown; failing both the label is blanked with its LED off.
            /// </summary>
            private void UpdateDisplay()
            {
                // If we've still got our PrepareEvent then decorate update using its validity
                PRIRORA.NetworkTypes.PrepareEventArgs prepare = labelPrepare;

                // Local copy of the value label
                PRIRORA.NetworkTypes.ValueEventArgs value = labelValue;
                PRIRORA.NetworkTypes.PrepareEventArgs source = sourcePrepare;

                // With a valid label prepare, the base colour comes from it. If no value has
                // arrived yet, nothing is sent to the displays.
                if (prepare != null && prepare.OutputValid == PRIRORA.NetworkTypes.OutputValidity.Valid)
                {
                    base.SetBaseColour(prepare.BaseColour, true);
                    if (value != null)
                    {
                        // A string list is sent to the displays as it is.
                        if (value is PRIRORA.NetworkTypes.StringListValueEventArgs)
                        {
                            this.SendToDisplays(value);
                        }
                        else if (value is PRIRORA.NetworkTypes.TextValueEventArgs)
                        {
                            // Labels need their strings as StringListValueEventArgs,
                            // so make one from the TextValueEventArgs's TxtValue
                            string txtValue = (value as PRIRORA.NetworkTypes.TextValueEventArgs).TxtValue;
                            // For example, a TxtValue of "Gain" becomes a one-item list containing
                            // "Gain".
                            this.SendToDisplays(new PRIRORA.NetworkTypes.StringListValueEventArgs(new List<string> { txtValue }));
                        }
                        else
                        {
                            // Any other value type is logged as an error and the label is blanked.
                            traceSource.TraceEvent(TraceEventType.Error, 0,
                                "LabelFunction.UpdateDisplay received unsupported label value {0}", value);
                            this.SendToDisplays(blankLabel);
                        }
                    }
                }
                else
                {
                    // Fallback while the label prepare is missing or not valid: show the source's
                    // colour and legends. A null Legends becomes an empty list.
                    if (source != null)
                    {
                        base.SetBaseColour(source.BaseColour, true);
                        this.SendToDisplays(source.Legends != null ? new PRIRORA.NetworkTypes.StringListValueEventArgs(source.Legends.ToList()) : new PRIRORA.NetworkTypes.StringListValueEventArgs());
                    }
                    else
                    {
                        // With neither prepare available, the LED is switched off and the label
                        // blanked.
                        base.SetBaseColour(PRIRORA.NetworkTypes.LedColourType.Off, true);
                        this.SendToDisplays(blankLabel);
                    }
                }
            }

            private void OnLabelPrepareChanged(
                object sender,
                PRIRORA.NetworkTypes.PrepareEventArgs e)
            {
                // Stored even when not valid, so UpdateDisplay takes the source branch for as long
                // as the label stays invalid.
                labelPrepare = e;

                // If we're about to lose or leave a valid state, clear out our label value
                if (e.OutputValid != PRIRORA.NetworkTypes.OutputValidity.Valid)
                {
                    // Dropping the value means that when the prepare becomes valid again, no stale
                    // text is sent until a new value arrives.
                    labelValue = null;
                }

                UpdateDisplay();
            }

            private void OnLabelDisplayChanged(
                object sender,
                PRIRORA.NetworkTypes.ValueEventArgs e)
            {
                // Only shown while the label prepare is valid. Otherwise it is kept and shown once
                // a valid prepare arrives, unless an invalid prepare clears it first.
                labelValue = e;
                UpdateDisplay();
            }

            private void OnSourcePrepareChanged(
                object sender,
                PRIRORA.NetworkTypes.PrepareEventArgs e)
            {
                // Stored even while the label's own prepare is valid. In that case it has no
                // effect until the label prepare goes invalid.
                sourcePrepare = e;

                //this is sent if the preparedata changed from invalid, we
                //want to send our current label string but with new colour
                //as well otherwise colour won't show till our label string changes
                UpdateDisplay();
            }

            /// <summary>
            /// Input reaching a label function is dropped and not forwarded to either control.
            /// </summary>
            protected override void Input(
                PRIRORA.NetworkTypes.ValueEventArgs e)
            {
                // Intentionally made to be empty
            }

        };

        /// <summary>
        /// Shows the default label, temporarily replaced by a value display string
        /// that reverts to the default label after a timeout
        /// </summary>
        private partial class TitleFunction : PRIRORA.AssignerLib.AssignerFunction
        {
            #region Labels update methods

            private const double RevertInterval = 1000;

            // Last 'Prepare' event we saw
            private PRIRORA.NetworkTypes.PrepareEventArgs defaultPrepare;

            // Last 'Value' event we saw
            private PRIRORA.NetworkTypes.ValueEventArgs defaultValue;

            /// <summary>
            /// Prepare and value behind the temporary text. They are kept apart from the default
            /// pair so the default label survives underneath the temporary text and can be
            /// restored.
            /// </summary>
            private PRIRORA.NetworkTypes.PrepareEventArgs tempPrepare;
            private PRIRORA.NetworkTypes.ValueEventArgs tempValue;

            /// <summary>
            /// Two separate generators, one for the default label and one for the temporary value
            /// text.
            /// </summary>
            private readonly PRIRORA.DisplayUtils.ValueDisplayStringGenerator defaultStringGenerator = new PRIRORA.DisplayUtils.ValueDisplayStringGenerator();
            private readonly PRIRORA.DisplayUtils.ValueDisplayStringGenerator tempStringGenerator = new PRIRORA.DisplayUtils.ValueDisplayStringGenerator();

            /// <summary>
            /// Started after a value update shows temporary text. When it elapses, UpdateDisplay
            /// runs with the Timeout reason, which falls back to the default label unless this
            /// surface is touching the control.
            /// </summary>
            private readonly System.Timers.Timer revertTimer;

            /// <summary>
            /// Why UpdateDisplay was called. The reason decides whether temporary text may be shown
            /// and whether the revert timer is restarted.
            /// </summary>
            private enum UpdateReason
            {
                Prepare,
                Value,
                Timeout
            }

            /// <summary>
            /// Updates the display based on current prepare/var data
            /// </summary>
            private void UpdateDefaultDisplay()
            {
                // Starts empty, so a missing or invalid prepare or a missing value sends an empty
                // title rather than leaving old text on the display.
                string label = string.Empty;

                // If we've got both of our prepare/value states then base 'source of updates' on these
                PRIRORA.NetworkTypes.PrepareEventArgs prepare = defaultPrepare;
                PRIRORA.NetworkTypes.ValueEventArgs value = defaultValue;

                // The default label needs a valid prepare and a value.
                if (prepare != null && prepare.OutputValid == PRIRORA.NetworkTypes.OutputValidity.Valid && value != null)
                {
                    label = defaultStringGenerator.FullDisplayString(value, prepare);
                }

                // Sent as TextValueEventArgs, unlike the TempTextValueEventArgs used for the
                // temporary text.
                base.SendToDisplays(new PRIRORA.NetworkTypes.TextValueEventArgs(label));
            }

            /// <summary>
            /// Shows temporary text only when both temp events are present and the prepare is
            /// valid. On top of that, one of three must hold: this surface is touching, the call
            /// comes from a new value, or the revert timer is still running. For a new value the
            /// timer is restarted; in every other failing case the default label is redrawn.
            /// </summary>
            private void UpdateDisplay(UpdateReason reason)
            {
                // If this update is the result of timeout, stop the timer
                if (reason == UpdateReason.Timeout)
                {
                    // Stopping first makes revertTimer.Enabled false for the check below. A
                    // timeout therefore reverts to the default label unless this surface is still
                    // touching.
                    revertTimer.Stop();
                }
                PRIRORA.NetworkTypes.PrepareEventArgs _prepare = tempPrepare;
                PRIRORA.NetworkTypes.ValueEventArgs _currentValue = tempValue;
                bool _shouldUpdateDisplay = false;
                if (_currentValue != null && _prepare != null)
                {
                    if (_prepare.OutputValid == PRIRORA.NetworkTypes.OutputValidity.Valid)
                    {
                        HashSet<short> _touchedBy = _prepare.TouchedBy;
                        // Our surface id is cast to short to match the TouchedBy set. With no
                        // surface id known, or no TouchedBy set, the control counts as not touched
                        // by us.
                        bool _touchedByUs = ourSurfaceId != null && _touchedBy != null && _touchedBy.Contains((short)(PRIRORA.NetworkTypes.SurfaceId)(ourSurfaceId));
                        // A prepare change while the timer runs refreshes the temporary text
                        // without extending the timer, because only a Value reason restarts it.
                        if (_touchedByUs || reason == UpdateReason.Value || revertTimer.Enabled)
                        {
                            _shouldUpdateDisplay = true;
                        }
                    }
                }

                // Update the display if we need to
                if (_shouldUpdateDisplay)
                {
                    string _label = tempStringGenerator.FullDisplayString(_currentValue, _prepare);

                    // An empty generated string sends nothing and leaves the timer alone, so
                    // whatever is on the display stays there.
                    if (!string.IsNullOrEmpty(_label))
                    {
                        // If we're responding to the arrival of an updated value based on current preconditions, stop
                        // the timer
                        if (reason == UpdateReason.Value)
                        {
                            // Stopping and then starting below restarts the timer, so each new
                            // value gets a full revert interval.
                            revertTimer.Stop();
                        }

                        // Send the generated string
                        base.SendToDisplays(new PRIRORA.NetworkTypes.TempTextValueEventArgs(_label));

                        // Start our 'revert to default label' timer if this update was caused by a new value
                        if (reason == UpdateReason.Value)
                        {
                            revertTimer.Start();
                        }
                    }
                }
                else
                {
                    // Every case that fails the checks above redraws the default label.
                    UpdateDefaultDisplay();
                }
            }

            #endregion

            #region Event handlers

            /// <summary>
            /// The base colour follows every default prepare. The title is only redrawn here when
            /// the prepare is not valid; a valid prepare waits for the next default value to
            /// redraw.
            /// </summary>
            private void OnDefaultPrepareChanged(
                object sender,
                PRIRORA.NetworkTypes.PrepareEventArgs e)
            {
                defaultPrepare = e;
                base.SetBaseColour(e.BaseColour, true);

                // If we're about to lose or leave a valid state, clear out our label value
                if (e.OutputValid != PRIRORA.NetworkTypes.OutputValidity.Valid)
                {
                    // Clearing the value makes UpdateDefaultDisplay send an empty title straight
                    // away.
                    defaultValue = null;

                    // force the quick update of the display now
                    UpdateDefaultDisplay();
                }
            }

            private void OnDefaultDisplayChanged(
                object sender,
                PRIRORA.NetworkTypes.ValueEventArgs e)
            {
                // Each new default value redraws the default label at once, even while temporary
                // text is showing.
                defaultValue = e;

                // force the quick update of the display now
                UpdateDefaultDisplay();
            }

            private void OnTempPrepareChanged(
                object sender,
                PRIRORA.NetworkTypes.PrepareEventArgs e)
            {
                tempPrepare = e;
                // Only redraws temporary text when this surface is touching or the revert timer is
                // still running; otherwise the default label is redrawn.
                UpdateDisplay(UpdateReason.Prepare);
            }

            private void OnTempDisplayChanged(
                object sender,
                PRIRORA.NetworkTypes.ValueEventArgs e)
            {
                tempValue = e;
                // A new value shows temporary text whether or not this surface is touching,
                // provided the temp prepare is valid.
                UpdateDisplay(UpdateReason.Value);
            }

            private void OnSurfaceIdChanged(object sender, System.Nullable<PRIRORA.NetworkTypes.SurfaceId> e)
            {
                // Only stored here. It is read on the next UpdateDisplay call when checking
                // whether this surface is touching.
                ourSurfaceId = e;
            }

            private void OnRevertTimerElapsed(
                object sender,
                System.Timers.ElapsedEventArgs e)
            {
                // Runs the Timeout path, which stops the timer and reverts unless this surface is
                // touching.
                UpdateDisplay(UpdateReason.Timeout);
            }
            /// <summary>
            /// Nullable surface id of this panel. While null, the touched-by-us check is false.
            /// </summary>
            private SurfaceId? ourSurfaceId;
            #endregion

            /// <summary>
            /// Input reaching the title function is dropped.
            /// </summary>
            protected override void Input(
                PRIRORA.NetworkTypes.ValueEventArgs e)
            {
                // Intentionally made to be empty
            }
        };

        /// <summary>
        /// A function named after a control plus ".Touch", with touch display settings. It keeps no
        /// reference to the control, subscribes to none of its events and ignores input.
        /// </summary>
        private class TouchFunction : PRIRORA.AssignerLib.AssignerFunction
        {
            /// <summary>
            /// Copies the control's regularity, regular value and index and appends TouchSuffix to
            /// its name, so its id differs from the control's own only by the suffix.
            /// </summary>
            public TouchFunction(PRIRORA.AssignerLib.AssignableControl control) :
                base
                (
                    control.Id.Name + FunctionPanelAdaptorIds.TouchSuffix,
                    control.Id.Regularity,
                    control.Id.Regular,
                    control.Id.Index,
                    PRIRORA.NetworkTypes.DisplayAs.Touch,
                    null,
                    PRIRORA.NetworkTypes.InputValidity.Valid,
                    PRIRORA.NetworkTypes.OutputValidity.InputReceived,
                    PRIRORA.NetworkTypes.DisplayUnits.Count,
                    PRIRORA.NetworkTypes.LedColourType.Off,
                    true
                )
            {
            }

            protected override void Input(
                PRIRORA.NetworkTypes.ValueEventArgs e)
            {
                // Intentionally made to be empty
            }
        };



        #endregion

    };

    /// <summary>
    /// Links one event control to one function in both directions: prepare, display and disconnect
    /// events from the control reach the function's controls, and input to the function is sent
    /// back to the control.
    /// </summary>
    internal class ForwardingFunction : PRIRORA.AssignerLib.AssignerFunction
    {

        /// <summary>
        /// Uses the given function id with push-button display settings and subscribes to the
        /// control's three events. The control is stored so Input can send back to it.
        /// </summary>
        public ForwardingFunction(PRIRORA.NetworkTypes.FunctionId functionId, PRIRORA.AssignerLib.EventAssignerControl control) :
            base
            (
                functionId,
                PRIRORA.NetworkTypes.DisplayAs.PushButton,
                null,
                PRIRORA.NetworkTypes.InputValidity.Valid,
                PRIRORA.NetworkTypes.OutputValidity.InputReceived,
                PRIRORA.NetworkTypes.DisplayUnits.Count,
                PRIRORA.NetworkTypes.LedColourType.Off,
                true
            )
        {
            this.control = control;

            control.PrepareChanged += new EventHandler<PRIRORA.NetworkTypes.PrepareEventArgs>(this.OnPrepareChanged);
            control.DisplayChanged += new EventHandler<PRIRORA.NetworkTypes.ValueEventArgs>(this.OnDisplayChanged);
            control.ProcessDisconnectChanged += new EventHandler(this.OnProcessDisconnectChanged);
        }

        /// <summary>
        /// Creates control from an event assigner control
        /// </summary>
        public ForwardingFunction(PRIRORA.AssignerLib.EventAssignerControl control) :
            this
            (
                new PRIRORA.NetworkTypes.FunctionId(control.Id.Name, control.Id.Regularity, control.Id.Regular, control.Id.Index),
                control
            )
        {
        }


        #region Display update methods

        /// <summary>
        /// Shared fallback prepare with input invalid and output InputReceived, used until the
        /// control supplies a real prepare.
        /// </summary>
        private static readonly PRIRORA.NetworkTypes.PrepareEventArgs defaultPrepareData = new PRIRORA.NetworkTypes.PrepareEventArgs()
        {
            InputValid = PRIRORA.NetworkTypes.InputValidity.Invalid,
            OutputValid = PRIRORA.NetworkTypes.OutputValidity.InputReceived
        };

        /// <summary>
        /// Only fills in the default when no prepare has been stored, so a prepare received in
        /// OnPrepareChanged is never overwritten.
        /// </summary>
        protected override void CollatePrepareData()
        {
            if (base.PrepareData == null)
            {
                base.PrepareData = defaultPrepareData;
            }
        }

        /// <summary>
        /// The control that supplies prepare and display events and receives input sent back from
        /// surfaces.
        /// </summary>
        private readonly PRIRORA.AssignerLib.EventAssignerControl control;

        private void OnPrepareChanged(
            object sender,
            PRIRORA.NetworkTypes.PrepareEventArgs e)
        {
            // The new prepare is stored before the controls are prepared, so PrepareAllControls
            // works with it, using the BlankLabel display action.
            base.PrepareData = e;
            base.PrepareAllControls(PRIRORA.AssignerLib.AssignableFunction.PrepareDisplayAction.BlankLabel);
        }

        private void OnDisplayChanged(
            object sender,
            PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            // Display values from the control are passed on unchanged to the displays of this
            // function.
            this.SendToDisplays(e);
        }

        private void OnProcessDisconnectChanged(
            object sender,
            EventArgs e)
        {
            // A disconnect on the control is passed on to every control assigned to this function.
            base.ProcessDisconnectAllControls();
        }


        #endregion

        protected override void Input(
            PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            // Surface input such as a press or turn is sent straight back to the wrapped control.
            this.control.Send(e);
        }

    };


    /// <summary>
    /// Builds an event control for a control id and a forwarding function for a function id,
    /// linking the two so events and input flow between them. Exposes both ids.
    /// </summary>
    public class FunctionControlPair
    {
        private readonly PRIRORA.AssignerLib.EventAssignerControl control;
        private readonly PRIRORA.AssignerLib.AssignerFunction function;

        public FunctionControlPair(PRIRORA.NetworkTypes.FunctionId functionId, PRIRORA.NetworkTypes.ControlId controlId)
        {
            // The control is created first because the forwarding function subscribes to its
            // events in its constructor.
            this.control = new PRIRORA.AssignerLib.EventAssignerControl(controlId);
            this.function = new ForwardingFunction(functionId, this.control);
        }

        /// <summary>
        /// The pair's function id, read from the forwarding function.
        /// </summary>
        public PRIRORA.NetworkTypes.FunctionId FunctionId
        {
            get { return this.function.Id; }
        }

        public PRIRORA.NetworkTypes.ControlId ControlId
        {
            get { return this.control.Id; }
        }
    };



}
