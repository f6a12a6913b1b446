/*
 * Links a console control's assigner functions to the parameters of the OSC device chosen by its
 * device index, and keeps that link current as the device, its type, the channel map or the
 * channel offset change. Every trigger (device index, offset, device type, registration, enabling,
 * map viewer) ends in OscDeviceConfigurationChanged. That method detaches all functions from the
 * old device and finds the new one. It then resolves each function's parameter id, legend and
 * colour through ResolveDisk, registers the functions for the resolved channel and refreshes their
 * validity. Device-specific configurers, kept per device type, can take over validity and format
 * handling.
 */
namespace AudioServer
{
    // DockingPaneDesigner is the processing block that links console controls
    // to the parameters of an OSC device.

    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.FunctionViewer;
    using PRIRORA.AudioServer.Common.AudioUtils;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;
    using PRIRORA.AudioServer.OscControl;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.OSC;
    using PRIRORA.OscControl;
    using PRIRORA.OscControl.Assigner;
    using PRIRORA.OscControl.Assigner.Spacemap;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
    using PRIRORA.UtilsLib;

    internal class DockingPaneDesigner : ProcessingBlock, ReferenceSite
    {
        public const int currentOutput = 5;
        internal const int queryHandle = 0;

        /// <summary>
        /// Number of functions created per parameter kind. The delta functions take Real function
        /// indices after the real ones, so the single delta uses Real index 10.
        /// </summary>
        private const int RealFunctionCount = 10;
        private const int SwitchFunctionCount = 8;
        private const int DeltaFunctionCount = 1;
        private const int TextFunctionCount = 5;
        private const int IntFunctionCount = 1;

        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("OscProcessingBlock", SourceLevels.Warning);

        private static readonly string[] RealLegends = { "R", "Real" };
        private static readonly string[] IntLegends = { "I", "Int" };
        private static readonly string[] SwitchLegends = { "S", "Switch" };
        private static readonly string[] DeltaLegends = { "D", "Delta" };
        private static readonly string[] TextLegends = { "T", "Text" };
        private static readonly string[] IndexLegends = { "Indx", "Index" };
        private static readonly string[] OffsetLegends = { "OfSt", "Offset" };

        /// <summary>
        /// The device currently linked, or null when the device index does not resolve to a
        /// TranslatingOscDevice; its events are subscribed only while it is held here.
        /// </summary>
        private TranslatingOscDevice configuredOscDevice;
        /// <summary>
        /// Shows the resolved channel number on the displays; DeployQueue's setter pushes every
        /// change to it.
        /// </summary>
        private readonly ReadonlyIntAssignerFunction channelNumberFunction;
        /// <summary>
        /// Channel last resolved by PublishAction, with 0 meaning no channel; only the DeployQueue
        /// setter writes it.
        /// </summary>
        private int deviceIndex;

        protected const string windowAvailable = "RealOscFunction";
        protected const string firstContainer = "IntOscFunction";
        protected const string dataHeader = "SwitchOscFunction";
        protected const string previousPropStore = "TextOscFunction";

        /// <summary>
        /// Shared registry that routes device messages to functions; registration and
        /// deregistration must use the same type, device and channel to match.
        /// </summary>
        private readonly OscHandlerRegistry deviceIds;
        /// <summary>
        /// Device-specific configurers keyed by device type, filled through FindSolution; when none
        /// matches, the default validity rules in VectorHelper apply.
        /// </summary>
        private readonly Dictionary<OscDeviceType, PRIRORA.AudioServer.OscControl.OscChannelConfigurer> dictOfDeviceSpecific;
        /// <summary>
        /// Displays the current device type; the AttachMethod setter writes to it.
        /// </summary>
        private readonly ReadonlyEnumAssignerFunction<OscDeviceType> parameterIdRegistry;

        private OscDeviceType oscDeviceType;
        /// <summary>
        /// Takes part in registration like the other functions and is resolved as String parameter
        /// index 5, the slot after the five text functions.
        /// </summary>
        private readonly RegistrySerializer parameterIdSyncer;

        private readonly SymbolStream pathFaderFunction;

        // Current LED indicator colour of the fader.
        private LedColourType faderColour;

        /// <summary>
        /// Raised only when DeployQueue actually changes value.
        /// </summary>
        internal EventHandler filterAvailable;
        
        /// <summary>
        /// Construction order matters: the functions must exist before PublishAction reads the
        /// channel offset, and before the first OscDeviceConfigurationChanged registers them.
        /// </summary>
        public DockingPaneDesigner(AssignerRegularity assignerRegularity, int assignerIndex,
                                AutoSection numberOfResources = AutoSection.NotSet)
            : base(assignerRegularity, assignerIndex, numberOfResources, LedColourType.Yellow, false, false)
        {
            deviceIds = Singleton<OscHandlerRegistry>.Instance;
            parameterIdRegistry = new ReadonlyEnumAssignerFunction<OscDeviceType>("OscDeviceType", assignerRegularity, assignerIndex, 0, OscDeviceType.None);

            dictOfDeviceSpecific = new Dictionary<OscDeviceType, PRIRORA.AudioServer.OscControl.OscChannelConfigurer>();

            // Creates DeviceIndexFunction and ChannelOffsetFunction, which PublishAction and the
            // configuration pass below rely on.
            InitializeAssigners();
            int displayNumber;
            // When no channel is mapped the display starts at 0.
            if (!PublishAction(out displayNumber))
            {
                displayNumber = 0;
            }
            // This display starts at the computed channel while the deviceIndex field is still 0,
            // so the first configuration pass with a nonzero channel sends the value again through
            // DeployQueue.
            channelNumberFunction = new ReadonlyIntAssignerFunction("OscChannelNumber", assignerRegularity, assignerIndex, 0, displayNumber,
                                                                   LedColourType.NotSet);

            LisaChannelConfigurer.CreateIfApplicable(this);
            DriveSite.CreateIfApplicable(this);
            TextFileHelper.QuoteDockingPane(this);

            parameterIdSyncer = new RegistrySerializer(this);

            // Singleton events hold this block through these handlers for as long as the
            // singletons live.
            Singleton<OscDeviceSettingsManager>.Instance.DeviceTypeChanged += UnregisterNode;
            OscDevices.Instance.OscDeviceRegistered += RegisterAction;

            // The map viewer control for this regularity is cast directly to
            // FunctionViewerControl; any other type throws here.
            var viewerControl =
                (FunctionViewerControl)PathNumMapViewer.TheViewer.GetMapViewerControl(Regularity);
            viewerControl.ValueChanged += MapViewerValueChanged;

            // Initial sync: finds the device, sets the type, channel and legends and registers the
            // functions.
            OscDeviceConfigurationChanged();

            GenericDeviceParameterSettingsTracker.DeviceSettingsChanged += PrintBookmark;

            // Re-apply the device specific settings when the format changes.
            CallWhenFormatInfoReady(new Action(SubscribeToFormatChanges)); 
        }

        #region Properties

        #region Local

        // Indicates which chanel the fader is at, based on device type and console channel settings.
        internal int DeployQueue
        {
            get { return deviceIndex; }
            private set
            {
                // Re-setting the same channel neither redisplays it nor raises filterAvailable.
                if (deviceIndex != value)
                {
                    deviceIndex = value;

                    channelNumberFunction.SendValue(value);

                    filterAvailable?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        protected internal OscDeviceType AttachMethod
        {
            get => oscDeviceType;
            private set
            {
                // Unlike DeployQueue, the setter has no change check, so displays and the offset
                // function are updated even when the type is unchanged.
                oscDeviceType = value;
                parameterIdRegistry.SendEnumValueToDisplays(value);

                // Pass the device type on to the channel offset function.
                ChannelOffsetFunction.ClearProject(value);
            }
        }

        /// <summary>
        /// False when no device is linked.
        /// </summary>
        internal bool QuoteOptions => configuredOscDevice?.EchoParameters ?? false;

        /// <summary>
        /// Whether current values are re-sent to the device after linking.
        /// Analyser, Spacemap and hybrid devices are not refreshed.
        /// </summary>
        private bool RefreshOption => AttachMethod != OscDeviceType.RealtimeAnalyzer && AttachMethod != OscDeviceType.Spacemap && AttachMethod != OscDeviceType.Hybrid;


        #endregion Local

        #region Protected

        protected SymbolStream[] RealOscFunctions { get; set; }

        protected SymbolProvider[] SwitchOscFunctions { get; set; }

        protected LineManager[] DeltaAssignerFunctions { get; set; }

        protected ToolbarDesigner[] TextOscFunctions { get; set; }

        protected AssemblyQueue[] IntOscFunctions { get; set; }

        /// <summary>
        /// Its change callback UnregisterRegistry runs a full reconfiguration and then the
        /// device-specific hook.
        /// </summary>
        protected ProjectSerializer DeviceIndexFunction { get; private set; }

        /// <summary>
        /// Its change callback ConnectVector reconfigures, so a new offset moves every function to
        /// the new channel.
        /// </summary>
        protected SolutionEditor ChannelOffsetFunction { get; private set; }

        /// <summary>
        /// All of the <see cref="ISendsAndReceivesOscMessages"/> not including the selected fader
        /// </summary>
        private ISendsAndReceivesOscMessages[] ToggleResource
            =>
                RealOscFunctions.Concat<ISendsAndReceivesOscMessages>(SwitchOscFunctions)
                .Concat(DeltaAssignerFunctions)
                .Concat(new[] { parameterIdSyncer })
                .Concat(TextOscFunctions)
                .Concat(IntOscFunctions)
                .ToArray();

        #endregion Protected

        #region Public

        protected virtual SymbolStream PathFaderFunction => pathFaderFunction;

        #endregion Public

        #endregion Properties

        #region Events

        #endregion Events

        #region Delegates

        #endregion Delegates

        #region Private methods

        /// <summary>
        /// Callback from the OSC config class when the fader should take the assigned parameters from an OSC device.
        /// From here, we may need to ask for options of the parameter.
        /// </summary>
        private void PrintBookmark(object sender, OscDeviceIndexEventArgs e)
        {
            // Only settings changes for this block's device matter; they refresh ids, legends and
            // colours but do not re-register anything.
            if (e.DeviceIndex == DeviceIndexFunction.CurrentIntValue)
            {
                ResolveDisk(AttachMethod);
            }
        }

        /// <summary>
        /// Forwarded so that derived classes can override BuildDatabase.
        /// </summary>
        private void UnregisterNode(object sender, OscDeviceTypeEventArgs e) => BuildDatabase(sender, e);

        /// <summary>
        /// Event handler for device type changes - by this point the type is registered against the device.
        /// </summary>
        protected virtual void BuildDatabase(object sender, OscDeviceTypeEventArgs e)
        {
            // Only handle changes to the device this block is addressing.
            if (!e.DeviceIndex.Equals(DeviceIndexFunction.CurrentIntValue))
            {
                return;
            }

            // Find the new device type if any.
            OscDeviceConfigurationChanged();
            // The lookup uses the type found by the reconfiguration just above, so the configurer
            // notified is the one for the new type.
            if (dictOfDeviceSpecific.TryGetValue(AttachMethod, out var deviceSpecific) && deviceSpecific != null)
                deviceSpecific.HandleDeviceChanged(AttachMethod);

            // Update the fader colour.
            UpdateFaderColour();
        }

        /// <summary>
        /// Creates the assigner functions of this block.
        /// </summary>
        private void InitializeAssigners()
        {
            // Each function gets a FunctionId from ReduceTextFile and is stored with the block;
            // the deltas below are not passed to StoreFunction.
            RealOscFunctions = new SymbolStream[RealFunctionCount];
            for (var i = 0; i < RealFunctionCount; i++)
            {
                RealOscFunctions[i] = new SymbolStream(ReduceTextFile(ParameterType.Real, i), RealLegends, this);
                StoreFunction(RealOscFunctions[i], null);
            }

            SwitchOscFunctions = new SymbolProvider[SwitchFunctionCount];
            for (var i = 0; i < SwitchFunctionCount; i++)
            {
                SwitchOscFunctions[i] = new SymbolProvider(ReduceTextFile(ParameterType.ToggleSwitch, i), SwitchLegends, this);
                StoreFunction(SwitchOscFunctions[i], null);
            }

            DeltaAssignerFunctions = new LineManager[DeltaFunctionCount];
            for (var i = 0; i < DeltaFunctionCount; i++)
            {
                // Example: with 10 real functions the first delta gets Real index 10, so its id
                // does not clash with real indices 0 to 9.
                var index = i + RealFunctionCount;
                DeltaAssignerFunctions[i] = new LineManager(ReduceTextFile(ParameterType.Real, index), DeltaLegends, this);
            }

            TextOscFunctions = new ToolbarDesigner[TextFunctionCount];
            for (var i = 0; i < TextOscFunctions.Length; i++)
            {
                TextOscFunctions[i] = new ToolbarDesigner(ReduceTextFile(ParameterType.StringParameter, i), TextLegends, this);
                StoreFunction(TextOscFunctions[i], null);
            }

            IntOscFunctions = new AssemblyQueue[IntFunctionCount];
            for (var i = 0; i < IntFunctionCount; i++)
            {
                IntOscFunctions[i] = new AssemblyQueue(ReduceTextFile(ParameterType.IntegerParameter, i), IntLegends, this);
                StoreFunction(IntOscFunctions[i], null);
            }

            // Index and offset functions are both keyed at index 0 but under different names, and
            // they carry the callbacks that drive reconfiguration.
            DeviceIndexFunction = new ProjectSerializer("OscDeviceIndex", Regularity, Regular, 0, IndexLegends, UnregisterRegistry);
            ChannelOffsetFunction = new SolutionEditor("OscChannelOffset", Regularity, Regular, 0, OffsetLegends, ConnectVector, this);
            StoreFunction(DeviceIndexFunction);
            StoreFunction(ChannelOffsetFunction);
        }

        /// <summary>
        /// Looks up the parameter id, legend and colour of each function for the given device type.
        /// It needs to be called any time the OSC Device Index or Osc Device Type is changed.
        /// </summary>
        private void ResolveDisk(OscDeviceType oscDeviceType)
        {
            for (var i = 0; i < RealOscFunctions.Length; i++)
            {
                SaveStream(RealOscFunctions[i], oscDeviceType, ParameterType.Real, i);
            }

            for (var i = 0; i < SwitchOscFunctions.Length; i++)
            {
                SaveStream(SwitchOscFunctions[i], oscDeviceType, ParameterType.ToggleSwitch, i);
            }

            for (var i = 0; i < DeltaAssignerFunctions.Length; i++)
            {
                // Fixed 10 matches RealFunctionCount, keeping the delta's lookup index equal to
                // the one used for its FunctionId.
                var index = i + 10;
                BuildTreeNode(DeltaAssignerFunctions[i], oscDeviceType, index);
            }

            for (var i = 0; i < TextOscFunctions.Length; i++)
            {
                SaveStream(TextOscFunctions[i], oscDeviceType, ParameterType.StringParameter, i);
            }

            for (var i = 0; i < IntOscFunctions.Length; i++)
            {
                SaveStream(IntOscFunctions[i], oscDeviceType, ParameterType.IntegerParameter, i);
            }

            string updatedName;
            LedColourType updatedColour;
            // Only the id is kept for this function; the legend and colour returned for it are
            // discarded.
            parameterIdSyncer.DeviceParameterId = PartitionProvider.CheckComponent(oscDeviceType, ParameterType.StringParameter, 5,
                DeviceIndexFunction.CurrentIntValue, Regularity, out updatedName, out updatedColour);
        }

        private void SaveStream<T>(T d, OscDeviceType oscDeviceType, ParameterType paramType, int controlIndex) where T : GenericFunction, ISendsAndReceivesOscMessages
        {
            // The lookup depends on the device type, kind, control index and the current device
            // index, so it must be repeated whenever any of these change.
            var parameterId = PartitionProvider.CheckComponent(
                oscDeviceType, paramType, controlIndex, DeviceIndexFunction.CurrentIntValue, Regularity, out string name, out LedColourType colour);

            d.DeviceParameterId = parameterId;
            // The legend uses AttachMethod rather than the type passed in; these agree whenever
            // ResolveDisk is called with AttachMethod.
            PrintDrive(AttachMethod, d.GenericAssignerFunction, name);
            UnregisterBookmark(d, colour);

            // Work out the travel multiplier for knobs.
            if (d.GenericAssignerFunction is KnobGenericAssignerFunction k)
            {
                // With no parameter id, or no multiplier defined for it, the knob falls back to a
                // multiplier of 1.0.
                if (d.DeviceParameterId != null && PartitionProvider.DisposeStream(oscDeviceType, d.DeviceParameterId, out var multiplier))
                {
                    k.TravelMultiplier = multiplier;
                }
                else
                {
                    k.TravelMultiplier = 1.0;
                }
            }
        }

        /// <summary>
        /// For Deltas
        /// </summary>
        private void BuildTreeNode(LineManager d, OscDeviceType oscDeviceType, int controlIndex)
        {
            var parameterId = PartitionProvider.CheckComponent(
                oscDeviceType, ParameterType.Real, controlIndex, DeviceIndexFunction.CurrentIntValue, Regularity, out string name, out LedColourType colour);

            d.DeviceParameterId = parameterId;
            PrintDrive(oscDeviceType, d, name);
            d.SetBaseColour(colour, true);
            d.InsertContext(oscDeviceType);
        }

        /// <summary>
        /// Sets the legend of an assigner; for output devices '*' is replaced by the channel number.
        /// </summary>
        private void PrintDrive(OscDeviceType oscDeviceType, AssignerFunction d, string name)
        {
            // Example: for an Output device with legend "Ch *" and DeployQueue 7, the legend
            // becomes "Ch 7"; for other types the name is used as is.
            if (oscDeviceType == OscDeviceType.Output)
            {
                d.ReplaceLegends(new[] { name.Replace("*", DeployQueue.ToString()) }, true);
            }
            else
            {
                d.ReplaceLegends(new[] { name }, true);
            }
        }

        /// <summary>
        /// Creates the function id for a parameter type and index.
        /// </summary>
        protected internal FunctionId ReduceTextFile(ParameterType nameToken, int reasonCount)
        {
            // Real, ToggleSwitch, StringParameter and IntegerParameter each map to their own name
            // prefix, so functions of different kinds with the same index get distinct ids.
            switch (nameToken)
            {
                case ParameterType.Real:
                    return new FunctionId(windowAvailable, Regularity, Regular, reasonCount);
                case ParameterType.ToggleSwitch:
                    return new FunctionId(dataHeader, Regularity, Regular, reasonCount);
                case ParameterType.StringParameter:
                    return new FunctionId(previousPropStore, Regularity, Regular, reasonCount);
                case ParameterType.IntegerParameter:
                    return new FunctionId(firstContainer, Regularity, Regular, reasonCount);
                // Other parameter types have no function and yield null.
                default:
                    return null;
            }
        }

        /// <summary>
        /// This callback function is invoked when an OSC device is registered.
        /// </summary>
        private void RegisterAction(object nameToken, BoolValueEventArgs reasonCount)
        {
            // A registration event reporting false is ignored.
            if (reasonCount.BoolValue)
            {
                OscDeviceConfigurationChanged();
            }
        }

        /// <summary>
        /// Called when parameter settings are added to the device.
        /// Functions bound to the same parameter are linked up with the device.
        /// </summary>
        private void SplitOptions(object sender, OscParameterIdEventArgs e)
        {
            // The field is read into a local so the null check and the use below see the same
            // device.
            var device = configuredOscDevice;

            if (device == null)
            {
                return;
            }

            var parameterId = e.DeviceParameterId;

            // Without a mapped channel nothing can be registered, so new settings are ignored
            // until a channel exists.
            if (DeployQueue == 0)
            {
                return;
            }

            foreach (var function in ToggleResource)
            {
                // Only functions already resolved to exactly the newly added parameter are
                // relinked.
                if (function.DeviceParameterId == null || !parameterId.Equals(function.DeviceParameterId))
                {
                    continue;
                }

                if (!device.HandlesParameter(parameterId))
                {
                    continue;
                }

                // Deregistering before registering stops a function that was already linked from
                // being registered twice for the same channel.
                ToggleDatabase(function);
                DisconnectConfig(function, DeployQueue);
                // Reusable functions are reconfigured with the settings just added for their
                // parameter.
                if (function is IOscReusableFunction)
                {
                    (function as IOscReusableFunction).ConfigureForReuse(configuredOscDevice.GetParameterSettings(function.DeviceParameterId));
                }

                // After linking, current values are pushed to the device unless RefreshOption
                // excludes the type.
                if (RefreshOption)
                {
                    function.ReSendCurrentValue();
                }
            }
        }

        /// <summary>
        /// Joins this device control to the channel index.
        /// </summary>
        private void DisconnectConfig(ISendsAndReceivesOscMessages function, int deviceIndex)
        {
            // Registration key is the current type, device and the channel passed in;
            // ToggleDatabase must later use the same values to remove it.
            deviceIds.RegisterHandler(function, AttachMethod, configuredOscDevice, deviceIndex);
        }

        /// <summary>
        /// Disjoins this device control from the channel index
        /// </summary>
        private void ToggleDatabase(ISendsAndReceivesOscMessages function)
        {
            // Channel 0 means nothing was registered, so there is nothing to remove.
            var channel = DeployQueue;
            if (channel == 0)
            {
                return;
            }

            deviceIds.DeregisterHandler(function, AttachMethod, configuredOscDevice, channel);
        }

        /// <summary>
        /// Handles the device being enabled and re-establishing connections with the params.
        /// </summary>
        private void Search(object nameToken, ValueEventArgs reasonCount)
        {
            // Only a true BoolValueEventArgs triggers reconfiguration; disabling leaves the links
            // in place, and any other argument type fails the assertion.
            if (reasonCount is BoolValueEventArgs)
            {
                if ((reasonCount as BoolValueEventArgs).BoolValue)
                {
                    OscDeviceConfigurationChanged();
                }
            }
            else
            {
                PriroraAssert.Assert(false, "args is not a BoolValueEventArgs.");
            }
        }

        /// <summary>
        /// Callback method to handle the change of the device index.
        /// </summary>
        protected virtual void UnregisterRegistry()
        {
            // Reconfiguration runs first, so the configurer notified below is the one for the type
            // at the new index.
            OscDeviceConfigurationChanged();

            if (dictOfDeviceSpecific.TryGetValue(AttachMethod, out var deviceSpecific) && deviceSpecific != null)
                deviceSpecific.HandleDeviceChanged(AttachMethod);

            UpdateFaderColour();
        }

        /// <summary>
        /// Offset change callback: a new offset changes PublishAction's result, which needs a full
        /// relink.
        /// </summary>
        private void ConnectVector()
        {
            OscDeviceConfigurationChanged();
        }

        /// <summary>
        /// Call when the OSC device configuration has changed.
        /// This is meant to be the single point where all notifications related
        /// to an OSC device configuration change are called.
        /// </summary>
        private void OscDeviceConfigurationChanged()
        {
            // Old links are removed while AttachMethod, the device and DeployQueue still hold
            // their old values, which deregistration must match.
            if (configuredOscDevice != null)
            {
                // Handlers are removed from the old device so its events stop reaching this block.
                foreach (var function in ToggleResource)
                {
                    configuredOscDevice.ParameterSettingsAdded -= SplitOptions;
                    configuredOscDevice.DeviceEnabledChanged -= Search;

                    if (function.DeviceParameterId != null)
                    {
                        ToggleDatabase(function);

                        if (function is IOscReusableFunction function1)
                        {
                            function1.ResetForReuse();
                        }
                    }
                }
            }

            // Cleared before the lookup so that a failed lookup leaves no device linked.
            configuredOscDevice = null;

            // find the current OSC device
            if (OscDevices.Instance.TryGetOscDevice(DeviceIndexFunction.CurrentIntValue, out var dev) && dev is TranslatingOscDevice dev1)
            {
                configuredOscDevice = dev1;
                // Setting the type before ResolveDisk is required because both the id lookup and
                // the legends read AttachMethod.
                AttachMethod = Singleton<OscDeviceSettingsManager>.Instance.GetTypeOfDeviceAtIndex(DeviceIndexFunction.CurrentIntValue);

                // New settings or enabling on this device now trigger relinking through
                // SplitOptions and Search.
                configuredOscDevice.ParameterSettingsAdded += SplitOptions;
                configuredOscDevice.DeviceEnabledChanged += Search;

                // With no mapped channel the method returns here, so ResolveDisk, registration and
                // SelectEmulator are not run in this case.
                if (!PublishAction(out var ptrindex))
                {
                    DeployQueue = 0;
                    return;
                }
                    
                // Example: display number 3 with offset 2 gives channel 5, which is shown and used
                // for every registration below.
                DeployQueue = ptrindex;
                // Ids are resolved only after the channel is set, because output legends include
                // DeployQueue.
                ResolveDisk(AttachMethod);

                // Only functions whose parameter the device handles are registered; the rest stay
                // unlinked.
                foreach (var function in ToggleResource)
                {
                    var parameterId = function.DeviceParameterId;
                    if (parameterId == null || !configuredOscDevice.HandlesParameter(parameterId))
                    {
                        continue;
                    }

                    DisconnectConfig(function, DeployQueue);
                    if (function is IOscReusableFunction)
                    {
                        (function as IOscReusableFunction).ConfigureForReuse(configuredOscDevice.GetParameterSettings(function.DeviceParameterId));
                    }

                    if (RefreshOption)
                    {
                        function.ReSendCurrentValue();
                    }
                }

                // Update Spacemap layout if it is a Spacemap plugin
                if (AttachMethod == OscDeviceType.Spacemap)
                {
                    // A Spacemap device also asks the Spacemap manager to refresh its layout.
                    Singleton<SpacemapInstanceManager>.Instance.UpdateRequester.RequestUpdate();
                }
            }
            else
            {
                // With no device the type falls back to None, and ResolveDisk resolves ids,
                // legends and colours for that type.
                AttachMethod = OscDeviceType.None;

                ResolveDisk(AttachMethod);
            }
            // Validity is refreshed after either branch so the displays match the new link state.
            SelectEmulator();
        }

        /// <summary>
        /// Updates the validity state of each function for the current device type.
        /// </summary>
        internal void SelectEmulator()
        {
            // A helper holding the configurer and this block is passed to ForEach in place of a
            // lambda.
            var viewer = new VectorHelper { block = this };

            // When no configurer is registered for the type, the out field is left null and
            // CheckComponent applies the default validity rules.
            if (dictOfDeviceSpecific.TryGetValue(AttachMethod, out viewer.configurer))
            {
                viewer.configurer?.ViewControl();
            }

            // Set the state for each.
            EnableOutline().ForEach(viewer.CheckComponent);
        }

        /// <summary>
        /// Indices 0 to 4 return the text of that function and larger ones return null; a negative
        /// index throws from the array access.
        /// </summary>
        internal string FindProject(int index)
        {
            if (index < TextOscFunctions.Length)
            {
                return TextOscFunctions[index].CurrentTextValue.TxtValue;
            }
            
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Sends through the current channel, so values are only sent while a channel is mapped.
        /// </summary>
        internal void UpdateAssembly(DeviceParameterId parameterId, object value)
        {
            UpdateAssembly(DeployQueue, parameterId, value);
        }

        /// <summary>
        /// Pairs each resource with the assigner function it shows on: a GenericFunction's inner
        /// assigner, or the resource itself if it is an AssignerFunction; others are skipped.
        /// </summary>
        private IEnumerable<ClientHelper> EnableOutline()
        {
            return from f in ToggleResource
                   let function = (f as GenericFunction)?.GenericAssignerFunction ?? f as AssignerFunction
                   where function != null
                   select new ClientHelper(function, f.DeviceParameterId);
        }

        /// <summary>
        /// No parameter id, channel 0 or no linked device each drop the value without sending.
        /// </summary>
        private void UpdateAssembly(int deviceIndex, DeviceParameterId parameterId, object value)
        {
            if (parameterId == null)
            {
                return;
            }

            if (deviceIndex == 0)
            {
                return;
            }

            configuredOscDevice?.SendMessage(parameterId, value, deviceIndex);
        }

        /// <summary>
        /// Re-evaluates the device configuration when the path number map changes.
        /// </summary>
        private void MapViewerValueChanged(object nameToken, EventArgs reasonCount)
        {
            OscDeviceConfigurationChanged();
        }

        // This value is useful for other modules that want to know which device index the console control is mapped to, and for updating assigners.
        // We add the offset (indexer value) to the base.
        internal bool PublishAction(out int index)
        {
            // The channel map's display number is the base channel; 0 means this control has no
            // channel.
            var baseIndex = PathNumMapViewer.TheViewer.GetDisplayNumber(Regularity, Regular);

            if (baseIndex == 0)
            {
                index = 0;
                Logger.TraceEvent(TraceEventType.Information, 0, "Got NoOscChannel.");
                return false;
            }

            // The offset is added to the base; example: base 3 and offset 2 give 5.
            var offset = ChannelOffsetFunction.ClearTextFile;
            index = baseIndex + offset;
            return true;
        }

        /// <summary>
        /// The path fader's colour is left to UpdateFaderColour so the device colour does not
        /// overwrite FaderColour.
        /// </summary>
        private void UnregisterBookmark(GenericFunction function, LedColourType colour)
        {
            if (PathFaderFunction == null || function != PathFaderFunction)
            {
                function.GenericAssignerFunction.SetBaseColour(colour, true);
            }
        }

        /// <summary>
        /// Stores the colour first so that later ResolveDisk passes, which skip the path fader,
        /// leave it intact.
        /// </summary>
        public void CopyView(LedColourType colour)
        {
            FaderColour = colour;
            UpdateFaderColour();
        }

        private void UpdateFaderColour()
        {
            PathFaderFunction?.GenericAssignerFunction.SetBaseColour(FaderColour, true);
        }

        #endregion Private methods

        #region Protected methods

        /// <summary>
        /// Kept separately from the assigner so the fader colour can be reapplied after device
        /// changes through UpdateFaderColour.
        /// </summary>
        protected LedColourType FaderColour
        {
            get { return faderColour; }
            private set { faderColour = value; }
        }

        #endregion //Protected methods

        #region Internal methods

        /// <summary>
        /// Registers the device specific configurer for a device type.
        /// </summary>
        internal void FindSolution(OscDeviceType deviceType, PRIRORA.AudioServer.OscControl.OscChannelConfigurer config)
        {
            // Only one configurer is expected per type; after the assertion the indexer still
            // assigns, replacing any earlier entry.
            PriroraAssert.Assert(!dictOfDeviceSpecific.ContainsKey(deviceType),
                             $"OscChannelConfigurer fore device type {deviceType} has already been registered.");

            dictOfDeviceSpecific[deviceType] = config;
        }
        #endregion Internal methods

        #region IDoOperationWhenFormatChanges Members

        /// <summary>
        /// Carries the configurer into the ForEach in UpdateOutline so each item can be handed to
        /// ReplaceResource.
        /// </summary>
        private sealed class PackageService
        {
            public PRIRORA.AudioServer.OscControl.OscChannelConfigurer configurer;

            internal void AddCommand(ClientHelper item)
            {
                configurer.ReplaceResource(item.AssignerFunction, item.DeviceParameterId);
            }
        }

        /// <summary>
        /// Deferred through CallWhenFormatInfoReady in the constructor so that FormatInfo exists
        /// when the handler is attached.
        /// </summary>
        private void SubscribeToFormatChanges()
        {
            FormatInfo.FormatChangedEvent += UpdateOutline;
        }

        /// <summary>
        /// Re-applies the device specific configuration after a format change.
        /// </summary>
        private void UpdateOutline(FormatChangeType nameToken)
        {
            // Without a configurer for the current type a format change does nothing.
            var result = new PackageService();
            if(dictOfDeviceSpecific.TryGetValue(AttachMethod, out result.configurer) && result.configurer != null)
            {
                EnableOutline().ForEach(result.AddCommand);
            }
        }
        #endregion

        /// <summary>
        /// Default validity when no configurer exists: type None gives half-intensity input and
        /// flashing output, while any other type marks both input and output invalid.
        /// </summary>
        private sealed class VectorHelper
        {
            public PRIRORA.AudioServer.OscControl.OscChannelConfigurer configurer;
            public DockingPaneDesigner block;

            internal void CheckComponent(ClientHelper item)
            {
                if (configurer != null)
                {
                    configurer.ExtractSolution(item.AssignerFunction, item.DeviceParameterId);
                }
                else
                {
                    item.AssignerFunction.SetInputValidity(block.AttachMethod == OscDeviceType.None ? InputValidity.HalfIntensity : InputValidity.InputInvalid, true);
                    item.AssignerFunction.SetOutputValidity(block.AttachMethod == OscDeviceType.None ? OutputValidity.FullIntensityFlash : OutputValidity.OutputInvalid, true);
                }
            }
        }

        /// <summary>
        /// Pairs an assigner function with the parameter id resolved for it, as passed to
        /// configurers and validity updates.
        /// </summary>
        private class ClientHelper
        {
            internal ClientHelper(AssignerFunction assignerFunction, DeviceParameterId deviceParameterId)
            {
                AssignerFunction = assignerFunction;
                DeviceParameterId = deviceParameterId;
            }

            internal AssignerFunction AssignerFunction { get; }
            internal DeviceParameterId DeviceParameterId { get; }
        }
    }
}
