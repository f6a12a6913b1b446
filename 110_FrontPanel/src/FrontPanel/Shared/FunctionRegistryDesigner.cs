/*
 * Builds the controls and functions for one function panel: the constructor makes one
 * EventAssignerControl per panel element, each named by appending a fixed suffix to the caller's
 * prefix, and then wraps those controls in AssignerFunction subclasses. BitmapDictionary relays
 * prepare, display and disconnect events from a control to its displays, and sends input back to
 * that control. ActionConverter builds a label from two prepare sources and a display value.
 * StubHelper shows a main text and temporary messages, using a timer to restore the main text.
 * IconInfo turns encoder touch presses into a redisplay request. The encoder-press label control
 * and the fader backstop control, with their functions, exist only when their Options flags are
 * set; DriveInvoker pairs a single control with one BitmapDictionary.
 */
using System;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using PRIRORA.Severity;
using Options;

namespace FrontPanel.Shared
{
    /// <summary>
    /// The Address/ID & Bitmap design patterns for the function panel label adaptor.
    /// </summary>
    public partial class RegistryDesigner
    {
        /// <summary>
        /// Suffixes appended to the constructor's prefix to name each control; no separator is
        /// added, so the prefix must supply its own.
        /// </summary>
        public const string nextPropStore = "FPAdaptor.Title";
        public const string syncObjectCache = "FPAdaptor.TopLeftSwitch";
        public const string activeManager = "FPAdaptor.TopLeftLabel";
        public const string wrapperDisposed = "FPAdaptor.Encoder";
        /// <summary>
        /// IconInfo appends this to the encoder control's name to name the touch function.
        /// </summary>
        private const string firstName = ".Touch";
        /// <summary>
        /// For prefix P the touch function is named P + "FPAdaptor.Encoder" + ".Touch", which is P
        /// + filterInitialized.
        /// </summary>
        public const string filterInitialized = wrapperDisposed + firstName;
        public const string timerInstance = "FPAdaptor.EncoderPress";
        public const string firstKeywords = "FPAdaptor.EncoderLabel";
        public const string outputLength = "FPAdaptor.EncoderPressLabel";
        public const string handlerDisposed = "FPAdaptor.FaderBackstop";
        public const string lastUri = "FPAdaptor.BottomLeftSwitch";
        public const string idHandle = "FPAdaptor.BottomLeftLabel";
        public const string nextLock = "FPAdaptor.BottomRightSwitch";
        public const string line = "FPAdaptor.BottomRightLabel";

        /// <summary>
        /// One control per panel element; urlMap and valuesID stay null when their Options flags
        /// are off.
        /// </summary>
        private readonly EventAssignerControl queryInstance;
        private readonly EventAssignerControl userDataToken;
        private readonly EventAssignerControl lastReason;
        private readonly EventAssignerControl namesInstance;
        private readonly EventAssignerControl lastWrapper;
        private readonly EventAssignerControl querySet;
        private readonly EventAssignerControl urlMap;
        private readonly EventAssignerControl valuesID;
        private readonly EventAssignerControl parentSyncObject;
        private readonly EventAssignerControl sessionEnabled;
        private readonly EventAssignerControl colorLength;
        private readonly EventAssignerControl lockHeader;
        /// <summary>
        /// Shared by every instance; ActionConverter logs unsupported label values to it.
        /// </summary>
        private static readonly SeverityTraceSource syncObjectAvailable = new SeverityTraceSource("FunctionPanelLabelAdaptor");


        /// <summary>
        /// Functions built over the controls in the constructor; valuesCache stays null unless
        /// HasBackstopPfl is set.
        /// </summary>
        private readonly StubHelper syncObjectCollection;
        private readonly BitmapDictionary idCollection;
        private readonly ActionConverter keywordsMap;
        private readonly BitmapDictionary filterAvailable;
        private readonly BitmapDictionary managerToken;
        private readonly IconInfo propStoreCache;
        private readonly ActionConverter messageMap;
        private readonly ActionConverter containerCollection;
        private readonly BitmapDictionary valuesCache;
        private readonly BitmapDictionary sessionInitialized;
        private readonly ActionConverter cancelToken;
        private readonly BitmapDictionary activeNames;
        private readonly ActionConverter wrapperPosition;

        /// <summary>
        /// Constructor.
        /// </summary>
        public RegistryDesigner(string nextPropStore,
            AssignerRegularity syncObjectCache,
            int activeManager)
        {
            // Every control shares the caller's regularity and activeManager and uses index 0, so
            // only the suffix tells them apart; with prefix "P" this control is named
            // "PFPAdaptor.Title".
            queryInstance = new EventAssignerControl(nextPropStore + RegistryDesigner.nextPropStore,
                syncObjectCache,
                activeManager,
                0);

            userDataToken = new EventAssignerControl(nextPropStore + RegistryDesigner.syncObjectCache, // Top left Switch
                syncObjectCache,
                activeManager,
                0);

            lastReason = new EventAssignerControl(nextPropStore + RegistryDesigner.activeManager, // Top left Label
                syncObjectCache,
                activeManager,
                0);

            namesInstance = new EventAssignerControl(nextPropStore + RegistryDesigner.wrapperDisposed, // Encoder
                syncObjectCache,
                activeManager,
                0);

            lastWrapper = new EventAssignerControl(nextPropStore + RegistryDesigner.timerInstance, // Encoder Press
                syncObjectCache,
                activeManager,
                0);

            querySet = new EventAssignerControl(nextPropStore + RegistryDesigner.firstKeywords, // Encoder Label
                syncObjectCache,
                activeManager,
                0);

            // When this flag is off, urlMap stays null and the containerCollection construction
            // below takes its fallback branch.
            if (Options.Options.HasFunctionPanelGroupEncoderPressLabels)
            {
                urlMap = new EventAssignerControl(nextPropStore + RegistryDesigner.outputLength, // Encoder Press Label
                    syncObjectCache,
                    activeManager,
                    0);
            }

            // valuesID here and valuesCache later depend on the same flag, so the control and its
            // BitmapDictionary exist together or not at all.
            if (Options.Options.HasBackstopPfl)
            {
                valuesID = new EventAssignerControl(nextPropStore + RegistryDesigner.handlerDisposed, // Fader Backstop
                    syncObjectCache,
                    activeManager,
                    0);
            }

            parentSyncObject = new EventAssignerControl(nextPropStore + RegistryDesigner.lastUri, // Bottom Left Switch
                syncObjectCache,
                activeManager,
                0);

            sessionEnabled = new EventAssignerControl(nextPropStore + RegistryDesigner.idHandle, // Bottom Left Label
                syncObjectCache,
                activeManager,
                0);

            colorLength = new EventAssignerControl(nextPropStore + RegistryDesigner.nextLock, // Bottom Right Switch
                syncObjectCache,
                activeManager,
                0);

            lockHeader = new EventAssignerControl(nextPropStore + RegistryDesigner.line, // Bottom Right Label
                syncObjectCache,
                activeManager,
                0);

            // The title function is given both the title control and the encoder control.
            syncObjectCollection = new StubHelper(queryInstance, // Title
                namesInstance); // Encoder

            // The single-argument BitmapDictionary constructor copies the control's name,
            // regularity, regular value and index into the function's id.
            idCollection = new BitmapDictionary(userDataToken); // Top left Switch

            filterAvailable = new BitmapDictionary(namesInstance); // Encoder

            managerToken = new BitmapDictionary(lastWrapper); // Encoder Press

            // The touch function is built from the encoder control and has no control of its own;
            // presses reach it as the encoder's function and are answered with a redisplay request
            // to the encoder.
            propStoreCache = new IconInfo(namesInstance); // Encoder Touch - detected by Encoder!

            if (Options.Options.HasBackstopPfl)
            {
                valuesCache = new BitmapDictionary(valuesID); // Fader Backstop
            }

            sessionInitialized = new BitmapDictionary(parentSyncObject); // Bottom Left Switch

            activeNames = new BitmapDictionary(colorLength); // Bottom Right Switch

            // The second argument is the control whose events drive the label shown on the first.
            keywordsMap = new ActionConverter(lastReason, userDataToken); // Top Left Label, driven by Top Left Switch

            messageMap = new ActionConverter(querySet, namesInstance); // Encoder Label, driven by Encoder

            // Without an encoder-press label control, the longer constructor builds the same
            // identity (prefix + outputLength, regularity, activeManager, index 0) with null in
            // place of the label control, so FreeLine has an Id in both configurations.
            containerCollection = urlMap != null
                ? new ActionConverter(urlMap, lastWrapper) // Encoder Press label, driven by Encoder Press
                : new ActionConverter(nextPropStore + RegistryDesigner.outputLength, // Encoder Press label, driven by Encoder Press
                    syncObjectCache,
                    activeManager,
                    0,
                    null,
                    lastWrapper);

            cancelToken = new ActionConverter(sessionEnabled, parentSyncObject); // Bottom Left Label, driven by Bottom Left Switch

            wrapperPosition = new ActionConverter(lockHeader, colorLength); // Bottom Right Label, driven by Bottom Right Switch
        }

        /// <summary>
        /// Each FunctionId property returns the Id of a function made in the constructor; the
        /// ControlId properties further down return control ids.
        /// </summary>
        public FunctionId RebuildNetwork // Title
        {
            get { return syncObjectCollection.Id; }
        }

        public FunctionId ClearFile // Top Left Switch
        {
            get { return idCollection.Id; }
        }

        public FunctionId DisposeOutline // Top Left Label
        {
            get { return keywordsMap.Id; }
        }

        public FunctionId RegisterView // Encoder
        {
            get { return filterAvailable.Id; }
        }

        public FunctionId UnregisterTextFile // Encoder Press
        {
            get { return managerToken.Id; }
        }

        public FunctionId CloseWindow // Encoder Touch
        {
            get { return propStoreCache.Id; }
        }

        public FunctionId RebuildCondition // Encoder Label
        {
            get { return messageMap.Id; }
        }

        public FunctionId FreeLine // Encoder Press Label
        {
            get { return containerCollection.Id; }
        }

        /// <summary>The bitmap interpreter that interprets the Fader Backstop number into the correct legend</summary>
        public FunctionId ReplaceDisk // Fader Back Stop
        {
            // valuesCache is assigned only when Options.Options.HasBackstopPfl is set.
            get { return valuesCache.Id; }
        }

        public FunctionId InsertEditor // Bottom Left Switch
        {
            get { return sessionInitialized.Id; }
        }

        public FunctionId JoinDomain // Bottom Left Label
        {
            get { return cancelToken.Id; }
        }

        public FunctionId NavigateStream // Bottom Right Switch
        {
            get { return activeNames.Id; }
        }

        public FunctionId UnregisterAspect // Bottom Right Label
        {
            get { return wrapperPosition.Id; }
        }

        /// <summary>
        /// These return the ids of the controls named prefix + constant in the constructor.
        /// </summary>
        public ControlId NavigateMethod // Title
        {
            get { return queryInstance.Id; }
        }
        public ControlId ExitComponent // Top Left Switch
        {
            get { return userDataToken.Id; }
        }

        public ControlId ConnectBitmap // Top Left Label
        {
            get { return lastReason.Id; }
        }

        public ControlId OpenQueue // Encoder
        {
            get { return namesInstance.Id; }
        }

        public ControlId FreeNode // Encoder Press
        {
            get { return lastWrapper.Id; }
        }

        public ControlId BuildDomain // Encoder Label
        {
            get { return querySet.Id; }
        }

        public ControlId SaveAssembly // Encoder Press Label
        {
            // urlMap is assigned only when Options.Options.HasFunctionPanelGroupEncoderPressLabels
            // is set.
            get { return urlMap.Id; }
        }

        public ControlId CheckIcon // Fader Backstop
        {
            // valuesID is assigned only when Options.Options.HasBackstopPfl is set.
            get { return valuesID.Id; }
        }

        public ControlId RegisterQueue // Bottom Left Switch
        {
            get { return parentSyncObject.Id; }
        }

        public ControlId ListDeployment // Bottom Left Label
        {
            get { return sessionEnabled.Id; }
        }

        public ControlId DeployWindow // Bottom Right Switch
        {
            get { return colorLength.Id; }
        }

        public ControlId DisposeMethod // Bottom Right Label
        {
            get { return lockHeader.Id; }
        }

        /// <summary>
        /// Converts an on-screen label.
        /// </summary>
        private partial class ActionConverter : AssignerFunction
        {
            /// <summary>
            /// Latest values from the three handlers: DisposeStub sets containerHandle,
            /// DeployDomain sets currentLog and EditConfig sets generatorAvailable. ReduceAction
            /// rebuilds the output from all three each time one of them changes.
            /// </summary>
            private PrepareEventArgs containerHandle;
            private ValueEventArgs currentLog;
            private PrepareEventArgs generatorAvailable;

            /// <summary>
            /// A single parameterless string-list value shared by all converters and sent on the
            /// fallback paths.
            /// </summary>
            private static readonly StringListValueEventArgs currentId = new StringListValueEventArgs();

            /// <summary>
            /// The new function takes its name, regularity, regular value and index from the first
            /// control, so the label function and label control share one identity.
            /// </summary>
            public ActionConverter(EventAssignerControl nextPropStore, EventAssignerControl syncObjectCache) :
                this(
                    nextPropStore.Id.Name,
                    nextPropStore.Id.Regularity,
                    nextPropStore.Id.Regular,
                    nextPropStore.Id.Index,
                    nextPropStore,
                    syncObjectCache)
            {
            }

            /// <summary>
            /// Priority order: a valid containerHandle sets the colour and shows currentLog.
            /// Failing that, generatorAvailable supplies the colour and legends. With neither, the
            /// LED is turned off and the shared empty-constructed list is sent.
            /// </summary>
            private void ReduceAction()
            {
                // Function is purely a slave - so we either have a valid number to prepare,
                // a valid number to display, or we don't have either.

                var prepareData = containerHandle;
                // The fields are copied to locals once, so each null check and the use that
                // follows it read the same reference.
                var displayData = currentLog;
                var labelPrepared = generatorAvailable;

                if (prepareData != null && prepareData.OutputValid == OutputValidity.Valid)
                {
                    SetBaseColour(prepareData.BaseColour);
                    // With valid prepare data but no display value, only the colour changes and
                    // nothing new is sent to the displays.
                    if (displayData != null)
                    {
                        // Only display a string list, disregarding previous display data
                        var stringList = displayData as StringListValueEventArgs;
                        // A string list is forwarded unchanged.
                        if (stringList != null)
                        {
                            SendToDisplays(displayData);
                        }
                        else
                        {
                            // A text value becomes a one-item list; for example, TxtValue "Gain"
                            // is sent as the list ["Gain"].
                            var textValue = displayData as TextValueEventArgs;
                            if (textValue != null)
                            {
                                var text = textValue.TxtValue;
                                SendToDisplays(new StringListValueEventArgs(new List<string> { text }));
                            }
                            else
                            {
                                // Any other value type is logged as an error, and the shared list
                                // is shown in its place.
                                syncObjectAvailable.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                                    "LabelFunction.UpdateDisplay received unsupported label value {0}", displayData);
                                SendToDisplays(currentId);
                            }
                        }
                    }
                }
                else
                {
                    // A null Legends collection produces a parameterless list rather than a
                    // failure.
                    if (labelPrepared != null)
                    {
                        SetBaseColour(labelPrepared.BaseColour);
                        SendToDisplays(labelPrepared.Legends != null
                            ? new StringListValueEventArgs(labelPrepared.Legends.ToList())
                            : new StringListValueEventArgs());
                    }
                    else
                    {
                        SetBaseColour(LedColourType.Off);
                        SendToDisplays(currentId);
                    }
                }
            }

            /// <summary>
            /// An invalid prepare drops the stored display value. Without this, a stale value would
            /// reappear when a later valid prepare arrived; with it, only the colour shows until
            /// DeployDomain supplies a new value.
            /// </summary>
            private void DisposeStub(object nextPropStore, PrepareEventArgs syncObjectCache)
            {
                containerHandle = syncObjectCache;

                // The argument must be non-null, because OutputValid is read without a check.
                if (syncObjectCache.OutputValid != OutputValidity.Valid)
                {
                    // Shouldn't be a valid display number, since no valid number is prepared.
                    currentLog = null;
                }

                ReduceAction();
            }

            /// <summary>
            /// The value is stored even while prepare data is invalid, and it appears once a valid
            /// prepare arrives through DisposeStub.
            /// </summary>
            private void DeployDomain(object nextPropStore, ValueEventArgs syncObjectCache)
            {
                currentLog = syncObjectCache;
                ReduceAction();
            }

            /// <summary>
            /// This source affects the output only while containerHandle is missing or not valid.
            /// </summary>
            private void EditConfig(object nextPropStore, PrepareEventArgs syncObjectCache)
            {
                generatorAvailable = syncObjectCache;
                ReduceAction();
            }


            /// <summary>
            /// Panel input is ignored; this function only drives displays.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }


        private partial class StubHelper : AssignerFunction
        {
            private const double parentWindow = 1000.0;
            /// <summary>
            /// containerHandle and currentLog feed the main text; lastId and captionCollection feed
            /// the temporary message.
            /// </summary>
            private PrepareEventArgs containerHandle;
            private ValueEventArgs currentLog;
            private PrepareEventArgs lastId;
            private ValueEventArgs captionCollection;

            /// <summary>
            /// activeOptions formats the main text, and nextName formats the temporary message.
            /// </summary>
            private readonly ValueDisplayStringGenerator nextName;
            private readonly ValueDisplayStringGenerator activeOptions;
            /// <summary>
            /// Holds a temporary message on screen: DetachServer restarts it, and its elapsed
            /// handler restores the main text.
            /// </summary>
            private readonly System.Timers.Timer pathDisposed;

            /// <summary>
            /// Display the message again
            /// </summary>
            private void AllocateComponent(object nextPropStore, System.Timers.ElapsedEventArgs syncObjectCache)
            {
                // Redraws the main text, then stops the timer so it fires once per message.
                AllocateAddin();
                pathDisposed.Stop();
            }

            /// <summary>
            /// Builds the main text. It falls back to an empty string when prepare data is missing
            /// or invalid or when there is no value, so the display is blanked rather than left as
            /// it was.
            /// </summary>
            private void AllocateAddin()
            {
                var display = string.Empty;

                var prepareData = containerHandle;
                var displayData = currentLog;
                if (prepareData != null && prepareData.OutputValid == OutputValidity.Valid && displayData != null)
                {
                    display = activeOptions.FullDisplayString(displayData, prepareData);
                }


                // A plain text value replaces whatever temporary message is showing.
                SendToDisplays(new TextValueEventArgs(display));
            }


            private void DetachServer()
            {
                var prepareId = lastId;
                // This local shadows the field of the same name; the value may be null and is
                // passed to the generator as it is.
                var captionCollection = this.captionCollection;
                if (prepareId != null && prepareId.OutputValid == OutputValidity.Valid)
                {
                    // Send message only if we have something to display
                    var messageDisplayString = nextName.FullDisplayString(captionCollection, prepareId);
                    // An empty message sends nothing and leaves the timer alone, so a message
                    // already showing keeps its remaining time.
                    if (!string.IsNullOrEmpty(messageDisplayString))
                    {
                        // Otherwise start the timer again...
                        pathDisposed.Stop();
                        SendToDisplays(new TempTextValueEventArgs(messageDisplayString));
                        pathDisposed.Start();
                    }
                }
            }


            /// <summary>
            /// The colour always follows the latest prepare. A valid prepare waits for a value from
            /// DeployDomain before redrawing, while an invalid one clears the value and blanks the
            /// text at once.
            /// </summary>
            private void DisposeStub(object nextPropStore, PrepareEventArgs syncObjectCache)
            {
                containerHandle = syncObjectCache;
                SetBaseColour(syncObjectCache.BaseColour);
                if (syncObjectCache.OutputValid != OutputValidity.Valid)
                {
                    // Shouldn't be a valid display number, since no valid number is prepared.
                    currentLog = null;
                    AllocateAddin();
                }
            }

            /// <summary>
            /// Each new value redraws the main text immediately, even if a temporary message is
            /// showing.
            /// </summary>
            private void DeployDomain(object nextPropStore, ValueEventArgs syncObjectCache)
            {
                currentLog = syncObjectCache;
                AllocateAddin();
            }

            /// <summary>
            /// An invalid message prepare redraws the main text at once; the timer is not stopped
            /// here, so if it is running it fires later and redraws again.
            /// </summary>
            private void FindAddin(object nextPropStore, PrepareEventArgs syncObjectCache)
            {
                lastId = syncObjectCache;
                if (syncObjectCache.OutputValid != OutputValidity.Valid)
                {
                    AllocateAddin();
                }
            }

            /// <summary>
            /// Each new caption tries to show a message; nothing appears unless lastId is valid and
            /// the formatted string is non-empty.
            /// </summary>
            private void RemoveVector(object nextPropStore, ValueEventArgs syncObjectCache)
            {
                captionCollection = syncObjectCache;
                DetachServer();
            }

            /// <summary>
            /// Panel input is ignored; this function only drives displays.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
            }
        }




        private class IconInfo : AssignerFunction
        {
            /// <summary>
            /// The encoder control that receives the redisplay requests.
            /// </summary>
            private readonly AssignableControl lockPosition;
            /// <summary>
            /// A single request instance, shared and reused for every send.
            /// </summary>
            private static readonly RequestRedisplayValueEventArgs childReason = new RequestRedisplayValueEventArgs();

            /// <summary>
            /// The name is the encoder control's name plus ".Touch", and the remaining identity
            /// fields are copied from it. The function shows as a switch, accepts input, never
            /// reports valid output and starts with its LED off.
            /// </summary>
            public IconInfo(AssignableControl nextPropStore)
                : base(nextPropStore.Id.Name + firstName,
                    nextPropStore.Id.Regularity,
                    nextPropStore.Id.Regular,
                    nextPropStore.Id.Index,
                    DisplayAs.Switch,
                    null,
                    InputValidity.Valid,
                    OutputValidity.NeverValid,
                    DisplayUnits.Nu,
                    LedColourType.Off)
            {
                lockPosition = nextPropStore; // Encoder
            }

            protected override void Input(ValueEventArgs e)
            {
                // Values that are not switch values, and switch events other than press and double
                // press, are ignored.
                var sw = e as SwitchValueEventArgs;
                if (sw != null)
                {
                    // Touch...
                    if (sw.SwitchValue == SwitchEventType.Press || sw.SwitchValue == SwitchEventType.DoublePress)
                    {
                        // ...drives a display refresh
                        lockPosition.Send(childReason);
                    }
                }
            }
        }

    }

    /// <summary>
    /// A two-way relay for one control: the control's prepare, display and disconnect events go out
    /// to this function's controls, and their input goes back to the control.
    /// </summary>
    internal class BitmapDictionary : AssignerFunction
    {
        private readonly EventAssignerControl addressPosition;

        /// <summary>
        /// The handlers are attached here, so events from the control reach this function from
        /// construction on.
        /// </summary>
        public BitmapDictionary(FunctionId nextPropStore, EventAssignerControl syncObjectCache)
            : base(
                nextPropStore,
                DisplayAs.UnsignedNumberLegend,
                null,
                InputValidity.Valid,
                OutputValidity.NeverValid,
                DisplayUnits.Nu,
                LedColourType.Off)
        {
            addressPosition = syncObjectCache;
            syncObjectCache.PrepareChanged += EnableTreeNode;
            syncObjectCache.DisplayChanged += SelectStream;
            syncObjectCache.ProcessDisconnectChanged += SplitMethod;
        }

        /// <summary>
        /// Builds a function id with the same name, regularity, regular value and index as the
        /// control.
        /// </summary>
        public BitmapDictionary(EventAssignerControl nextPropStore)
            : this(new FunctionId(nextPropStore.Id.Name, nextPropStore.Id.Regularity, nextPropStore.Id.Regular,
                nextPropStore.Id.Index), nextPropStore)
        {
        }

        /// <summary>
        /// Stores the prepare in the base PrepareData, then pushes it to all attached controls with
        /// CatchUp.
        /// </summary>
        private void EnableTreeNode(object nextPropStore, PrepareEventArgs syncObjectCache)
        {
            PrepareData = syncObjectCache;
            PrepareAllControls(PrepareDisplayAction.CatchUp);
        }

        /// <summary>
        /// Display values are passed to the displays unchanged.
        /// </summary>
        private void SelectStream(object nextPropStore, ValueEventArgs syncObjectCache)
        {
            SendToDisplays(syncObjectCache);
        }

        /// <summary>
        /// A disconnect on the control disconnects every control attached to this function.
        /// </summary>
        private void SplitMethod(object nextPropStore, EventArgs syncObjectCache)
        {
            ProcessDisconnectAllControls();
        }

        /// <summary>
        /// Input is sent straight back to the underlying control.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            addressPosition.Send(e);
        }
    }

    /// <summary>
    /// Drives a bitmap interpreter to display all-off.
    /// </summary>
    public class DriveInvoker
    {
        /// <summary>
        /// A control built from the ControlId argument, and a BitmapDictionary that relays between
        /// that control and the given FunctionId.
        /// </summary>
        private readonly EventAssignerControl nextPropStore;
        private readonly AssignerFunction syncObjectCache;

        public DriveInvoker(FunctionId nextPropStore, ControlId syncObjectCache)
        {
            // The control is created first because the BitmapDictionary constructor subscribes to
            // its events.
            this.nextPropStore = new EventAssignerControl(syncObjectCache);
            this.syncObjectCache = new BitmapDictionary(nextPropStore, this.nextPropStore);
        }

        /// <summary>
        /// function Id to drive the bitmap interpreter
        /// </summary>
        public FunctionId SearchPartition
        {
            // The Id of the BitmapDictionary built in the constructor.
            get { return syncObjectCache.Id; }
        }

        public ControlId DeployIcon
        {
            // The Id of the control built from the ControlId argument.
            get { return nextPropStore.Id; }
        }
    }
}
