using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;

using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Container to instantiate function-control groups and their inter-connections 
    /// within a function panel.
    /// </summary>
    public partial class ProcessEditor
    {
        /// <summary>
        /// Control name suffix of the title display.
        /// </summary>
        public const string childHandler = "FPAdaptor.Title";
        /// <summary>
        /// Control name suffix of the top-left switch.
        /// </summary>
        public const string sessionPosition = "FPAdaptor.TopLeftSwitch";
        /// <summary>
        /// Control name suffix of the top-left label.
        /// </summary>
        public const string idInstance = "FPAdaptor.TopLeftLabel";
        /// <summary>
        /// Control name suffix of the encoder.
        /// </summary>
        public const string userDataAvailable = "FPAdaptor.Encoder";

        /// <summary>
        /// Suffix appended to a control name to name its touch function.
        /// </summary>
        private const string containerInstance = ".Touch";
        /// <summary>
        /// Function name suffix of the encoder touch function.
        /// </summary>
        public const string nameHandle = "FPAdaptor.Encoder.Touch";
        /// <summary>
        /// Control name suffix of the encoder press.
        /// </summary>
        public const string firstVersion = "FPAdaptor.EncoderPress";
        /// <summary>
        /// Control name suffix of the encoder label.
        /// </summary>
        public const string nameLength = "FPAdaptor.EncoderLabel";
        /// <summary>
        /// Control name suffix of the bottom-left switch.
        /// </summary>
        public const string namesList = "FPAdaptor.BottomLeftSwitch";
        /// <summary>
        /// Control name suffix of the bottom-left label.
        /// </summary>
        public const string firstOptions = "FPAdaptor.BottomLeftLabel";
        /// <summary>
        /// Control name suffix of the bottom-right switch.
        /// </summary>
        public const string activeCancel = "FPAdaptor.BottomRightSwitch";
        /// <summary>
        /// Control name suffix of the bottom-right label.
        /// </summary>
        public const string idMap = "FPAdaptor.BottomRightLabel";

        /// <summary>
        /// Title display control.
        /// </summary>
        private readonly EventAssignerControl lastCategory;
        /// <summary>
        /// Top-left switch control.
        /// </summary>
        private readonly EventAssignerControl previousUserData;
        /// <summary>
        /// Top-left label control.
        /// </summary>
        private readonly EventAssignerControl syncObjectCount;
        /// <summary>
        /// Encoder control.
        /// </summary>
        private readonly EventAssignerControl parentWindow;
        /// <summary>
        /// Encoder press control.
        /// </summary>
        private readonly EventAssignerControl activeOptions;
        /// <summary>
        /// Encoder label control.
        /// </summary>
        private readonly EventAssignerControl handlerSet;
        /// <summary>
        /// Bottom-left switch control.
        /// </summary>
        private readonly EventAssignerControl reasonPosition;
        /// <summary>
        /// Bottom-left label control.
        /// </summary>
        private readonly EventAssignerControl idInitialized;
        /// <summary>
        /// Bottom-right switch control.
        /// </summary>
        private readonly EventAssignerControl addressAvailable;
        /// <summary>
        /// Bottom-right label control.
        /// </summary>
        private readonly EventAssignerControl urlList;

        /// <summary>
        /// Title display function, also showing encoder values temporarily.
        /// </summary>
        private readonly ControlSet colorInstance;
        /// <summary>
        /// Top-left switch function.
        /// </summary>
        private readonly ActivatorDictionary currentOptions;
        /// <summary>
        /// Top-left label function.
        /// </summary>
        private readonly ToolboxSite activeSession;
        /// <summary>
        /// Encoder function.
        /// </summary>
        private readonly ActivatorDictionary nameDisposed;
        /// <summary>
        /// Encoder press function.
        /// </summary>
        private readonly ActivatorDictionary keywordsInitialized;
        /// <summary>
        /// Encoder touch function.
        /// </summary>
        private readonly ComponentSettings nextQuery;
        /// <summary>
        /// Encoder label function.
        /// </summary>
        private readonly ToolboxSite captionCache;
        /// <summary>
        /// Bottom-left switch function.
        /// </summary>
        private readonly ActivatorDictionary firstSession;
        /// <summary>
        /// Bottom-left label function.
        /// </summary>
        private readonly ToolboxSite windowLength;
        /// <summary>
        /// Bottom-right switch function.
        /// </summary>
        private readonly ActivatorDictionary nextWrapper;
        /// <summary>
        /// Bottom-right label function.
        /// </summary>
        private readonly ToolboxSite handlerDisposed;

        /// <summary>
        /// Constructs a new <c>ProcessEditor</c> object with the specified control 
        /// identifier information. The identifiers must correspond with those of the controls 
        /// in the subsystem.
        /// </summary>
        /// <param name="childHandler">prefix of the control names</param>
        /// <param name="sessionPosition">regularity of the controls</param>
        /// <param name="idInstance">index of the controls</param>
        public ProcessEditor(string childHandler, AssignerRegularity sessionPosition, int idInstance)
        {
            // Every control is named as the caller's prefix plus a fixed suffix and shares the
            // same regularity and index, with 0 as the last argument. A prefix of "Left." gives
            // "Left.FPAdaptor.Title". The names must match the controls in the subsystem, or the
            // functions attach to nothing.
            lastCategory =
                new EventAssignerControl(childHandler + ProcessEditor.childHandler, sessionPosition, idInstance, 0);
            previousUserData =
                new EventAssignerControl(childHandler + ProcessEditor.sessionPosition, sessionPosition, idInstance, 0);
            syncObjectCount =
                new EventAssignerControl(childHandler + ProcessEditor.idInstance, sessionPosition, idInstance, 0);
            parentWindow =
                new EventAssignerControl(childHandler + ProcessEditor.userDataAvailable, sessionPosition, idInstance, 0);
            activeOptions =
                new EventAssignerControl(childHandler + ProcessEditor.firstVersion, sessionPosition, idInstance, 0);
            handlerSet =
                new EventAssignerControl(childHandler + ProcessEditor.nameLength, sessionPosition, idInstance, 0);
            reasonPosition =
                new EventAssignerControl(childHandler + ProcessEditor.namesList, sessionPosition, idInstance, 0);
            idInitialized =
                new EventAssignerControl(childHandler + ProcessEditor.firstOptions, sessionPosition, idInstance, 0);
            addressAvailable =
                new EventAssignerControl(childHandler + ProcessEditor.activeCancel, sessionPosition, idInstance, 0);
            urlList =
                new EventAssignerControl(childHandler + ProcessEditor.idMap, sessionPosition, idInstance, 0);

            // The title function takes both the title control and the encoder control, so that
            // turning the encoder can briefly replace the title with the encoder's value.
            colorInstance = new ControlSet(lastCategory, parentWindow);
            currentOptions = new ActivatorDictionary(previousUserData);
            // The encoder control is shared by four functions: the title, this encoder function,
            // the touch function and the encoder label. Each one subscribes to it independently.
            nameDisposed = new ActivatorDictionary(parentWindow);
            keywordsInitialized = new ActivatorDictionary(activeOptions);
            // The touch function appends ".Touch" to the encoder control's name, giving prefix +
            // "FPAdaptor.Encoder.Touch". This keeps its identity distinct from the encoder
            // function, which uses the bare control name.
            nextQuery = new ComponentSettings(parentWindow);
            firstSession = new ActivatorDictionary(reasonPosition);
            nextWrapper = new ActivatorDictionary(addressAvailable);


            // Each label function is paired with the switch or encoder it labels. That control's
            // legends are shown whenever the label itself has no valid value.
            activeSession = new ToolboxSite(syncObjectCount, previousUserData);
            captionCache = new ToolboxSite(handlerSet, parentWindow);
            windowLength = new ToolboxSite(idInitialized, reasonPosition);
            handlerDisposed = new ToolboxSite(urlList, addressAvailable);
        }

        /// <summary>
        /// Identifies the trace event source.
        /// </summary>
        private static readonly SeverityTraceSource dataMap =
          new SeverityTraceSource("FunctionPanelLabelAdaptor", true);

        /// <summary>
        /// The function panel's title function.
        /// </summary>
        public FunctionId ShowDockingPane { get { return colorInstance.Id; } }

        /// <summary>
        /// The function panel's top-left switch function.
        /// </summary>
        public FunctionId ClearTextFile { get { return currentOptions.Id; } }

        /// <summary>
        /// The function panel's top-left label function.
        /// </summary>
        public FunctionId ResolveConfig { get { return activeSession.Id; } }

        /// <summary>
        /// The function panel's encoder function.
        /// </summary>
        public FunctionId ShowStub { get { return nameDisposed.Id; } }

        /// <summary>
        /// The function panel's encoder press function.
        /// </summary>
        public FunctionId DeployMenuItem { get { return keywordsInitialized.Id; } }

        /// <summary>
        /// The function panel's encoder touch function.
        /// </summary>
        public FunctionId ExtractFunction { get { return nextQuery.Id; } }

        /// <summary>
        /// The function panel's encoder label function.
        /// </summary>
        public FunctionId SortContext { get { return captionCache.Id; } }

        /// <summary>
        /// The function panel's bottom-left switch function.
        /// </summary>
        public FunctionId ChangeGroup { get { return firstSession.Id; } }

        /// <summary>
        /// The function panel's bottom-left label function.
        /// </summary>
        public FunctionId EditConfig { get { return windowLength.Id; } }

        /// <summary>
        /// The function panel's bottom-right switch function.
        /// </summary>
        public FunctionId RebuildMethod { get { return nextWrapper.Id; } }

        /// <summary>
        /// The function panel's bottom-right label function.
        /// </summary>
        public FunctionId ChangeDrive { get { return handlerDisposed.Id; } }

        /// <summary>
        /// The function panel's title control.
        /// </summary>
        public ControlId SplitControl { get { return lastCategory.Id; } }

        /// <summary>
        /// The function panel's top-left switch control.
        /// </summary>
        public ControlId GenerateSymbol { get { return previousUserData.Id; } }

        /// <summary>
        /// The function panel's top-left label control.
        /// </summary>
        public ControlId ConnectView { get { return syncObjectCount.Id; } }

        /// <summary>
        /// The function panel's encoder control.
        /// </summary>
        public ControlId ReplacePage { get { return parentWindow.Id; } }

        /// <summary>
        /// The function panel's encoder press control.
        /// </summary>
        public ControlId BatchBuildRegistry { get { return activeOptions.Id; } }

        /// <summary>
        /// The function panel's encoder label control.
        /// </summary>
        public ControlId DetachPlugin { get { return handlerSet.Id; } }

        /// <summary>
        /// The function panel's bottom-left switch control.
        /// </summary>
        public ControlId ChangeDomain { get { return reasonPosition.Id; } }

        /// <summary>
        /// The function panel's bottom-left label control.
        /// </summary>
        public ControlId DeployDisk { get { return idInitialized.Id; } }

        /// <summary>
        /// The function panel's bottom-right switch control.
        /// </summary>
        public ControlId UncheckProject { get { return addressAvailable.Id; } }

        /// <summary>
        /// The function panel's bottom-right label control.
        /// </summary>
        public ControlId ChangePane { get { return urlList.Id; } }

        /// <summary>
        /// Mimics the generic display function.
        /// </summary>
        private class ActivatorDictionary : AssignerFunction
        {
            /// <summary>
            /// Control to send any input events.
            /// Typically a local display control that is shared with other functions.
            /// </summary>
            private readonly EventAssignerControl propStoreHandle;

            /// <summary>
            /// Constructs a new display mimic function object that shares the supplied local 
            /// display control.
            /// </summary>
            /// <param name="childHandler">
            /// local display control to share - this function connects to the 
            /// control's non-consuming events to process its display state
            /// </param>
            public ActivatorDictionary(EventAssignerControl childHandler)
              : base(childHandler.Id.Name, childHandler.Id.Regularity, childHandler.Id.Regular,
              childHandler.Id.Index, DisplayAs.Name,
              null, InputValidity.Validated, OutputValidity.Invalid, DisplayUnits.Segments,
              LedColourType.Error, true)
            {
                // The control is kept so that user input can be sent back to it from Input.
                propStoreHandle = childHandler;
                // These subscriptions on the shared control are how the function mirrors its
                // state. Prepare, display and disconnect events are each passed through to this
                // function's own displays.
                childHandler.PrepareChanged += EditCondition;
                childHandler.DisplayChanged += ChangeActivity;
                childHandler.ProcessDisconnectChanged += AddBookmark;
            }

            /// <summary>
            /// Event handler passed through from the shared local display control.
            /// </summary>
            /// <param name="childHandler">event sender - ignored</param>
            /// <param name="sessionPosition">prepare event data of the shared display</param>
            private void EditCondition(object childHandler, PrepareEventArgs sessionPosition)
            {
                // PrepareData must be assigned before PrepareAllControls, so the attached controls
                // are prepared with the new state rather than the previous one.
                PrepareData = sessionPosition;
                PrepareAllControls(PrepareDisplayAction.ReplyVad);
            }

            /// <summary>
            /// Event handler passed through from the shared local display control.
            /// </summary>
            /// <param name="childHandler">event sender - ignored</param>
            /// <param name="sessionPosition">displayed element value from local shared display</param>
            private void ChangeActivity(object childHandler, ValueEventArgs sessionPosition)
            {
                // The displayed value is forwarded unchanged. This function adds no formatting of
                // its own.
                SendToDisplays(sessionPosition);
            }

            /// <summary>
            /// Event handler passed through from the shared local display control.
            /// </summary>
            /// <param name="childHandler">event sender - ignored</param>
            /// <param name="sessionPosition">event data - ignored</param>
            private void AddBookmark(object childHandler, EventArgs sessionPosition)
            {
                // When the shared control disconnects, every control attached to this function is
                // disconnected too, so none keeps showing stale state.
                ProcessDisconnectAllControls();
            }

            /// <summary>
            /// Passes the input value through from the function's single input to its shared 
            /// display control.
            /// </summary>
            /// <param name="e">value entered by the user</param>
            protected override void Input(ValueEventArgs e)
            {
                // This function has a single input, and it goes straight to the shared control.
                // Its effect therefore depends entirely on that control's handling.
                propStoreHandle.Send(e);
            }
        } // private class ActivatorDictionary : AssignerFunction

        /// <summary>
        /// Mimics a display label function.
        /// </summary>
        private partial class ToolboxSite : AssignerFunction
        {
            /// <summary>
            /// Latest prepare state
            /// </summary>
            private PrepareEventArgs pathHandle;
            /// <summary>
            /// Latest label value received.
            /// </summary>
            private ValueEventArgs timerAvailable;
            /// <summary>
            /// Latest prepare event of the associated control, whose legends are shown
            /// when no valid label is available.
            /// </summary>
            private PrepareEventArgs optionsSet;
            /// <summary>
            /// Displayed when the label input is an empty array.
            /// </summary>
            private static readonly StringListValueEventArgs rootOptions =
                new StringListValueEventArgs();

            /// <summary>
            /// Updates the displayed value.
            /// </summary>
            private void RemoveDeployment()
            {
                // Avoid locking while updating stored values
                PrepareEventArgs lastPasswordValue = pathHandle;
                // The fields are copied to locals, so one pass works on a consistent set of values
                // even if a handler replaces a field part-way through.
                ValueEventArgs idMax = timerAvailable;
                PrepareEventArgs lastConnected = optionsSet;

                // A valid prepare state of the label takes priority over the associated control's
                // legends. If that state is valid but no label value has arrived yet, only the
                // colour changes and the display keeps its previous content.
                if (lastPasswordValue != null && lastPasswordValue.OutputValid == OutputValidity.Vad)
                {
                    SetBaseColour(lastPasswordValue.BaseColour, true);
                    if (idMax != null)
                    {
                        // A string list is already in display form and is sent as is.
                        if (idMax is StringListValueEventArgs)
                        {
                            SendToDisplays(idMax);
                        }
                        else if (idMax is TextValueEventArgs)
                        {
                            // A single text value is wrapped in a one-item list. For example, the
                            // text "Gain" is displayed as the list ["Gain"].
                            string path = (idMax as TextValueEventArgs).TxtValue;
                            SendToDisplays(new StringListValueEventArgs(new List<string> { path }));
                        }
                        else
                        {
                            // Any other value type is logged and replaced by an empty list, so the
                            // display is blanked rather than left showing an old label.
                            dataMap.TraceEvent(TraceEventType.Error, 0,
                              "LabelFunction.UpdateDisplay received unsupported label value {0}",
                              idMax);
                            SendToDisplays(rootOptions);
                        }
                    }
                }
                else if (lastConnected != null)
                {
                    // With no valid label, the associated control's colour and legends are used.
                    // Null legends become an empty list.
                    SetBaseColour(lastConnected.BaseColour, true);
                    SendToDisplays(lastConnected.Legends != null
                      ? new StringListValueEventArgs(lastConnected.Legends.ToList())
                      : new StringListValueEventArgs());
                }
                else
                {
                    // With neither a valid label nor an associated control state, the display
                    // shows the error colour and an empty list.
                    SetBaseColour(LedColourType.Error, true);
                    SendToDisplays(rootOptions);
                }
            }

            /// <summary>
            /// Event handler for prepare state changes.
            /// Updates the state and the screen.
            /// </summary>
            /// <param name="childHandler">event source - ignored</param>
            /// <param name="sessionPosition">prepare event data</param>
            private void CheckMemory(object childHandler, PrepareEventArgs sessionPosition)
            {
                // The prepare state is stored before the update so that RemoveDeployment sees it.
                pathHandle = sessionPosition;
                if (sessionPosition.OutputValid != OutputValidity.Vad)
                {
                    // Leaving the valid state discards the label value. If the state later becomes
                    // valid again, the old label is not shown until a new value arrives.
                    timerAvailable = null;
                }
                RemoveDeployment();
            }

            /// <summary>
            /// Event handler for new display label event arguments.
            /// </summary>
            /// <param name="childHandler">event source - ignored</param>
            /// <param name="sessionPosition">display label event data</param>
            private void ConnectMethod(object childHandler, ValueEventArgs sessionPosition)
            {
                // Each new label value replaces the previous one. It is displayed only while the
                // prepare state is valid.
                timerAvailable = sessionPosition;
                RemoveDeployment();
            }

            /// <summary>
            /// Event handler for prepare events of the associated control.
            /// </summary>
            /// <param name="childHandler">event source - ignored</param>
            /// <param name="sessionPosition">prepare event data of the associated control</param>
            private void ViewDialog(object childHandler, PrepareEventArgs sessionPosition)
            {
                // Only the associated control's latest prepare event is kept. It matters only
                // while no valid label exists.
                optionsSet = sessionPosition;
                RemoveDeployment();
            }

            /// <summary>
            /// Ignores the input - display functions have none.
            /// </summary>
            /// <param name="e">ignored</param>
            protected override void Input(ValueEventArgs e)
            {
            }
        } // private partial class ToolboxSite : AssignerFunction

        /// <summary>
        /// Mimics a title display function that temporarily shows encoder values.
        /// </summary>
        private partial class ControlSet : AssignerFunction
        {
            /// <summary>
            /// The delay before this function returns to the title.
            /// </summary>
            private const double categoryInitialized = 1000;

            /// <summary>
            /// Most recent title prepare event arguments.
            /// </summary>
            private PrepareEventArgs pathHandle;
            /// <summary>
            /// Most recent title value event arguments.
            /// </summary>
            private ValueEventArgs timerAvailable;
            /// <summary>
            /// Most recent encoder prepare event arguments.
            /// </summary>
            private PrepareEventArgs optionsInstance;
            /// <summary>
            /// Most recent encoder value event arguments.
            /// </summary>
            private ValueEventArgs messageHeader;
            /// <summary>
            /// Converts the encoder value into a temporary display string.
            /// </summary>
            private readonly ValueDisplayStringGenerator windowID;

            /// <summary>
            /// Generator for the title display string.
            /// </summary>
            private readonly ValueDisplayStringGenerator currentGenerator;

            /// <summary>
            /// Timer used to return the display to the title after a temporary value has been shown.
            /// </summary>
            private readonly Timer categoryID;

            /// <summary>
            /// Event handler called after the temporary display delay has elapsed.
            /// </summary>
            /// <param name="childHandler">Event source - ignored</param>
            /// <param name="sessionPosition">elapsed time data - ignored</param>
            private void UnregisterOutline(object childHandler, ElapsedEventArgs sessionPosition)
            {
                // This runs on a timer thread, not on the thread that raises the control events.
                // The timer is stopped after the title is restored, so it fires once per temporary
                // value shown instead of repeating.
                CheckPane();
                categoryID.Stop();
            }

            /// <summary>
            /// Presents the title in the display window based on the current state.
            /// </summary>
            private void CheckPane()
            {
                // The empty string is the default, so an invalid state or a missing title value
                // blanks the title.
                string path = string.Empty;

                PrepareEventArgs lastPath = pathHandle;
                ValueEventArgs idMax = timerAvailable;

                // The title text is generated only when the state is valid and a value has been
                // received.
                if (lastPath != null && lastPath.OutputValid == OutputValidity.Vad && idMax != null)
                {
                    path = currentGenerator.FullDisplayString(idMax, lastPath);
                }

                // The title is sent as ordinary text. The encoder value, by contrast, is sent as
                // temporary text.
                SendToDisplays(new TextValueEventArgs(path));
            }

            /// <summary>
            /// Shows the encoder value as temporary text if it is ready.
            /// </summary>
            private void GenerateNetwork()
            {
                PrepareEventArgs lastPath = optionsInstance;
                ValueEventArgs idMax = messageHeader;

                // An encoder value is shown only while the encoder's prepare state is valid.
                // Otherwise the title stays in place.
                if (lastPath != null && lastPath.OutputValid == OutputValidity.Vad)
                {
                    string value = windowID.FullDisplayString(idMax, lastPath);
                    // An empty display string shows nothing and leaves the timer untouched, so the
                    // current title or temporary text stays unchanged.
                    if (!string.IsNullOrEmpty(value))
                    {
                        // Stopping before starting restarts the countdown. Each new encoder value
                        // gets the full delay before the title returns, so a steadily turned
                        // encoder keeps its value on screen.
                        categoryID.Stop();
                        SendToDisplays(new TempTextValueEventArgs(value));
                        categoryID.Start();
                    }
                }
            }

            /// <summary>
            /// Event handler for new title preparation data.
            /// </summary>
            /// <param name="childHandler">event source - ignored</param>
            /// <param name="sessionPosition">title prepare event arguments</param>
            private void CheckMemory(object childHandler, PrepareEventArgs sessionPosition)
            {
                pathHandle = sessionPosition;
                // The colour follows every title prepare event, but the text is redrawn here only
                // when the state becomes invalid. In the valid case, the redraw waits for the next
                // title value.
                SetBaseColour(sessionPosition.BaseColour, true);
                if (sessionPosition.OutputValid != OutputValidity.Vad)
                {
                    // Dropping the stored title stops a stale title from reappearing after the
                    // state returns to valid.
                    timerAvailable = null;

                    CheckPane();
                }
            }

            /// <summary>
            /// Event handler for new title event data.
            /// </summary>
            /// <param name="childHandler">event source - ignored</param>
            /// <param name="sessionPosition">title data</param>
            private void ConnectMethod(object childHandler, ValueEventArgs sessionPosition)
            {
                // A new title is drawn at once, even if a temporary encoder value is being shown.
                // The later timer tick then redraws the same title.
                timerAvailable = sessionPosition;

                CheckPane();
            }

            /// <summary>
            /// Event handler for new encoder preparation data.
            /// </summary>
            /// <param name="childHandler">event source - ignored</param>
            /// <param name="sessionPosition">encoder prepare event arguments</param>
            private void ToggleEditor(object childHandler, PrepareEventArgs sessionPosition)
            {
                optionsInstance = sessionPosition;
                // When the encoder becomes invalid, the title is restored immediately instead of
                // waiting for the timer. Any running timer still fires later and simply redraws
                // the title.
                if (sessionPosition.OutputValid != OutputValidity.Vad)
                {
                    CheckPane();
                }
            }

            /// <summary>
            /// Event handler for new encoder event data.
            /// </summary>
            /// <param name="childHandler">event source - ignored</param>
            /// <param name="sessionPosition">encoder data</param>
            private void CloseDrive(object childHandler, ValueEventArgs sessionPosition)
            {
                // Only the latest encoder value is kept. Each new value refreshes the temporary
                // text and restarts the delay.
                messageHeader = sessionPosition;

                GenerateNetwork();
            }

            /// <summary>
            /// Ignores the input - display functions have none.
            /// </summary>
            /// <param name="e">ignored</param>
            protected override void Input(ValueEventArgs e)
            {
            }
        } // private partial class ControlSet : AssignerFunction

        /// <summary>
        /// Mimics a touch function.
        /// </summary>
        private class ComponentSettings : AssignerFunction
        {
            /// <summary>
            /// The shared touch control to send touch events with.
            /// </summary>
            private readonly AssignableControl keywordsHandle;

            /// <summary>
            /// Constructs a new touch mimic function object that shares the supplied 
            /// touch control.
            /// </summary>
            /// <param name="childHandler">touch control to share</param>
            public ComponentSettings(AssignableControl childHandler)
              : base(childHandler.Id.Name + ProcessEditor.containerInstance, childHandler.Id.Regularity,
              childHandler.Id.Regular, childHandler.Id.Index, DisplayAs.Touch,
              null, InputValidity.Validated, OutputValidity.Invalid, DisplayUnits.Segments,
              LedColourType.Error, true)
            {
                // The control is held so that touches can be forwarded to it. This function has no
                // display state of its own.
                keywordsHandle = childHandler;
            }

            /// <summary>
            /// Requests a display update to get back LED colour information from the 
            /// display model.
            /// </summary>
            private static readonly RequestRedisplayValueEventArgs dataInitialized =
                  new RequestRedisplayValueEventArgs();

            /// <summary>
            /// Requests a redisplay from the shared control when the input is touched.
            /// </summary>
            /// <param name="e">ignored</param>
            protected override void Input(ValueEventArgs e)
            {
                // A touch does not send the touched value. It asks the shared control to
                // redisplay, which returns the current LED colour. The same request instance is
                // reused for every touch.
                keywordsHandle.Send(dataInitialized);
            }
        } // private class ComponentSettings : AssignerFunction
    } // public partial class ProcessEditor
} // namespace FrontPanel.Shared
