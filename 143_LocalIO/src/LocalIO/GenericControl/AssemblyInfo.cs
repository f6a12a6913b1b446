namespace LocalIO.GenericControl
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using PRIRORA.LocalIO;
    using PRIRORA.RouterCard;
    using PRIRORA.AssignerLib;
    using PRIRORA.AssignerLib.FunctionViewer;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.RouterCard.GenericControl.Functions;
    using PRIRORA.IOCard;
    using PRIRORA.IOCard.Adc;
    using PRIRORA.DspIO;
    using PRIRORA.RoutingEngine.IO;
    using PRIRORA.ConsoleRouting;
    using PRIRORA.ConsoleRouting.RemoteClientSupport;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.Platform;
    using PRIRORA.RalneRen.Platform.SettingsViewer;
    using PRIRORA.TempestUtils;
    using PRIRORA.SolraLor.Parameters;
    using PRIRORA.SolraLor.Permissions;
    using PRIRORA.AudioEngineLib.IO;
    using PRIRORA.SolraLor.GenericControl;
    using PRIRORA.UtilsLib;
    using PRIRORA.UtilsLib.Platform.Composition;
    using PRIRORA.IODevice.GenericControl;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.IODevice;
    using SettingsDevices = PRIRORA.NetworkTypes.IODevice.DevicesSettingsValueEventArgs;
    using Slot = PRIRORA.RouterCard.GenericControl.AdcParametersControlSlot;
    using AdcInput = PRIRORA.IOCard.Adc.CardInput;
    using ModelSet = System.Collections.Generic.HashSet<PRIRORA.NetworkTypes.Model>;

    internal class AssemblyInfoAttribute : Attribute
    {
        /// <summary>
        /// Initialize a new instance of the
        /// <see cref="AssemblyInfoAttribute"/> class.
        /// </summary>
        /// <param name="str">
        /// The module ID.
        /// </param>
        public AssemblyInfoAttribute(String str)
        {
        }
    }

    internal sealed class InternalIOAdcSlots
    {
        #region Constructors

        public InternalIOAdcSlots(CardDriver cardDriver, int cardNumber)
        {
            foreach (var step in Enumerable
                .Zip(
                    CreateSlots(cardNumber),
                    cardDriver.Adcs,
                    (slot, adc) => new { slot, adc }))
            {
                step.slot.AttachAdc(step.adc);
            }
        }

        #endregion

        #region Methods

        private static IEnumerable<Slot> CreateSlots(int cardNumber)
        {
            return Enumerable
            .Range(1, 16)
            .Select(channelNumber => new Slot(
                    AssignerRegularity.IOMap,
                    cardNumber,
                    0,
                    channelNumber));
        }

        #endregion
    }

    /// <summary>
    /// Assigner function to modify I/O settings
    /// </summary>
    internal sealed class ChangeRouterCardIoSettingsAssignerFunction : AssignerFunction
    {
        #region Static Fields

        /// <summary>
        ///     Trace source specific to this class, for filtering hardware status messages.
        /// </summary>
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("LocalIO.ChangeRouterCardIoSettingsAssignerFunction");
        #endregion Static Fields

        #region Fields
        /// <summary>
        /// The router card whose I/O settings are changed.
        /// </summary>
        private readonly Card041 routerCard;
        #endregion Fields

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="ChangeRouterCardIoSettingsAssignerFunction"/> class
        ///     and sets it up to send and receive values from the client.
        /// </summary>
        /// <param name="cardNumber">
        /// Zero based router card index.
        /// </param>
        /// <param name="card">
        /// Host card being controlled.
        /// </param>
        public ChangeRouterCardIoSettingsAssignerFunction(int cardNumber, Card041 card)
            : base(
                "IOSettingsChange",
                AssignerRegularity.IOMap,
                cardNumber,
                0,
                DisplayAs.VarLEDs,
                null,
                InputValidity.Any,
                OutputValidity.Any,
                DisplayUnits.DecimalInteger,
                LedColourType.GreenToRedThroughYellow,
                true)
        {
            routerCard = card;
            ListenForSettingsChanges(routerCard.Adcs());
            ListenForSettingsChanges(routerCard.Dacs());
            ListenForSettingsChanges(routerCard.RensaviaInputPairs());
            ListenForSettingsChanges(routerCard.RensaviaOutputPairs());
        }
        #endregion Constructors

        #region Override Methods

        /// <summary>
        /// Receive a device settings value event with index and settings, then
        /// attempt to apply it to the host at the given index.
        /// </summary>
        /// <param name="valueEventArgs">Expected to be of <cref>DeviceIOSettingsValueEventArgs</cref>.</param>
        protected override void Input(ValueEventArgs valueEventArgs)
        {
            var settings = valueEventArgs as DeviceIOSettingsValueEventArgs;
            if (settings == null)
            {
                return;
            }
            try
            {
                if (!routerCard.TryApplyIOSettings(settings.SettingsIndex, settings.Settings))
                {
                    SendMessage(new ErrorMsgEventArgs("Failed to apply settings to device.", MsgAssignerArgs.StatusMessageDuration.Two));
                    Trace.TraceEvent(
                        System.Diagnostics.TraceEventType.Error,
                        0,
                        "Failed to apply settings to device");
                }
            }
            catch (Exception exception)
            {
                SendMessage(new ErrorMsgEventArgs("Failed to apply settings to device.", MsgAssignerArgs.StatusMessageDuration.Two));
                Trace.TraceEvent(
                    System.Diagnostics.TraceEventType.Error,
                    0,
                    "Failed to apply settings to device with {0}",
                    exception);
                throw;
            }
        }
        #endregion Override Methods

        #region Methods

        private void ListenForSettingsChanges<T>(IEnumerable<CardIO<T>> settingsPackage)
        {
            foreach (var device in settingsPackage)
            {
                device.DeviceIO.SettingsChanged += (sender, args) =>
                    SendToDisplays(
                        new DeviceIOSettingsValueEventArgs
                        {
                            SettingsIndex = device.IndexOnCard,
                            Settings = args.Settings
                        });
            }
        }
        #endregion Methods
    }

    /// <summary>
    /// Intermediate holder for creating the internal I/O BoardAPI object.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal class InternalIOBootstrapComponent : ServerBootstrapComponent
    {
        #region Constructors
        /// <summary>
        ///     Initializes a new instance of the <see cref="InternalIOBootstrapComponent"/> class.
        /// </summary>
        /// <param name="driver">
        /// Driver service for the server installation.
        /// </param>
        [ImportingConstructor]
        private InternalIOBootstrapComponent(InternalIODriver driver)
        {
            foreach (var routerCardHost in driver.RouterCardHosts)
            {
                CreateFunctions(routerCardHost);
                CreateRoutedDomainNamesServer(routerCardHost);
            }
        }
        #endregion Constructors

        #region Methods

        private static void CreateFunctions(RouterCardHost routerCardHost)
        {
            PriroraAssert.Assert(routerCardHost != null, "routerCardHost is null");
            var routerCard = routerCardHost.RouterCard;
            CardDriver internalIOIoCard;
            try {
                internalIOIoCard = routerCard.HostedIOCards[0];
            }
            catch (Exception)
            {
                PriroraAssert.Assert(false, "Internal I/O router card has no I/O card");
                throw;
            }
            int cardNumber = routerCardHost.CardNumber;
            new InternalIOIsFittedFunction(cardNumber, internalIOIoCard);
            new InternalIOFirmwareFunction(cardNumber, internalIOIoCard);
            new InternalIOAdcSlots(internalIOIoCard, cardNumber);
            new RouterCardIOSettingsAssignerFunction(cardNumber, routerCard);
            new ChangeRouterCardIoSettingsAssignerFunction(cardNumber, routerCard);
            new InternalIODacGainFunction(routerCard, cardNumber);
            new InternalIOClearAttentionLeds(routerCard, cardNumber);
        }

        private static void CreateRoutedDomainNamesServer(RouterCardHost routerCardHost)
        {
            PriroraAssert.Assert(routerCardHost != null, "routerCardHost is null");
            var context = new RoutedDomainNamesContext(routerCardHost.CardNumber);
            IDspSource[] sources = routerCardHost.ConnectorDspIORange
                .InputComponentDomainsByDspSource
                .Keys.ToArray();
            IDspDest[] dests = routerCardHost.ConnectorDspIORange
                .OutputComponentDomainsByDspDest
                .Keys.ToArray();
            IEnumerable<NamedRoutePoint> sourceDomainNames = sources.Select(
                (source, index) => NamedRoutePoint.BuildFromRoutable(source, index + 1));
            IEnumerable<NamedRoutePoint> destDomainNames = dests.Select(
                (dest, index) => NamedRoutePoint.BuildFromRoutable(dest, index + 1));
            var slave = new RoutedDomainNamesServer(
                context,
                sourceDomainNames,
                destDomainNames,
                null);
            int domainNameIndex = 1;
            foreach (var source in sources)
            {
                slave.RegisterRoutingSource(source, domainNameIndex++);
            }
            domainNameIndex = 1;
            foreach (var dest in dests)
            {
                slave.RegisterRoutingDest(dest, domainNameIndex++);
            }
        }
        #endregion Methods
    }

    /// <summary>
    /// Function that applies a gain to all DACs of the router card.
    /// </summary>
    internal sealed class InternalIODacGainFunction : MultiDacGainFunction
    {
        #region Fields

        /// <summary>
        /// The router card whose DACs are controlled.
        /// </summary>
        private readonly Card041 routerCard;

        #endregion Fields

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="InternalIODacGainFunction"/> class.
        /// </summary>
        /// <param name="card">
        /// The router card.
        /// </param>
        /// <param name="cardNumber">
        /// The router card position.
        /// </param>
        public InternalIODacGainFunction(Card041 card, int cardNumber)
            : base("DacGain", AssignerRegularity.IOMap, cardNumber, 0)
        {
            routerCard = card;
        }
        #endregion Constructors

        #region Override Methods

        /// <summary>
        /// Provided by derived class to update the D/A hardware after a setting has been changed.
        /// </summary>
        protected override void UpdateHardware()
        {
            var settings = new DacSettings { Gain = this.CurrentRealValue.RealValue };

            foreach (var dac in routerCard.Dacs())
            {
                dac.ApplySettings(settings);
            }
        }

        #endregion Override Methods
    }

    /// <summary>
    /// Function that allows the BoardAPI to report it's version number
    /// for update firmware facilities
    /// </summary>
    internal sealed class InternalIOFirmwareFunction : OutputOnlyAssignerFunction
    {
        #region Fields

        private readonly CardDriver cardDriver;
        private readonly int cardNumber;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalIOFirmwareFunction"/> class.
        /// </summary>
        /// <param name="cardNumber">
        /// The zero base audio host card position.
        /// </param>
        /// <param name="driver">
        /// Internal I/O IOCard Driver object used to control.
        /// </param>
        public InternalIOFirmwareFunction(int cardNumber, CardDriver driver)
            : base("Firmware", AssignerRegularity.IOMap, cardNumber, 0, DisplayAs.VersionNumberList, null)
        {
            cardDriver = driver;
            this.cardNumber = cardNumber;
            cardDriver.IsFittedChanged += OnIsFittedChanged;
            cardDriver.FirmwareVersionChanged += OnFirmwareVersionChanged;
            SendVersionData();
        }

        #endregion Constructors

        #region Methods

        private void OnIsFittedChanged(object sender, EventArgs e)
        {
            SendVersionData();
        }

        private void OnFirmwareVersionChanged(object sender, EventArgs e)
        {
            SendVersionData();
        }

        private void SendVersionData()
        {
            if (!cardDriver.IsFitted) return;
            const int BOARD_FIRMWARE_INDEX = 0;
            IOFirmwareUpdater updater = RouterCardHost.DspDriver.IoFirmwareUpdater;
            var versionData =
                new[]
                    {
                        updater.VersionDataBuilder
                                .Get023VersionData(
                                    new VersionedComponentInfo(
                                        "Internal I/O",
                                        cardDriver.FirmwareVersion,
                                        cardNumber,
                                        BOARD_FIRMWARE_INDEX,
                                        true),
                                    cardNumber
                                )
                    };

            SendToDisplays(
                new VersionListValueEventArgs(versionData));
        }
        #endregion Methods
    }

    /// <summary>
    /// Outputs intrinsics to UI when supported.
    /// </summary>
    internal sealed class InternalIOIsFittedFunction : OutputOnlyAssignerFunction
    {
        #region Static Fields

        private static readonly ModelSet FittedModels =
            new ModelSet(new[]
            {
                   Model.MADI,
                   Model.HAPI,
                   Model.Downmix2Pod,
                   Model.AutomationPod
            });
        #endregion Static Fields

        #region Fields

        private readonly CardDriver cardDriver;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalIOIsFittedFunction"/> class.
        /// </summary>
        /// <param name="cardNumber">
        /// The host.
        /// </param>
        /// <param name="driver">
        /// The isFittedProvider.
        /// </param>
        public InternalIOIsFittedFunction(
            int cardNumber,
            CardDriver driver)
            : base("IsFitted", AssignerRegularity.IOMap, cardNumber, 0, DisplayAs.LED, null)
        {
            cardDriver = driver;
            // In software implementations the pod info is not available
            if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
            {
                driver.IsFittedChanged += OnIsFittedChanged;
                SendIsFitted(driver.IsFitted);
            }
            else if (Regular == 2)
            {
                UpdateFromModel();
                //We hear about changes through this generic mechanism.
                SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.ValueChanged += OnCurrentModelChanged;
            }
            else
            {
                SendIsFitted(true);
            }
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Listener method for when whether the pod is fitted or not changes.  For when IsFitted
        /// is an assignable function rather than live.
        /// </summary>
        /// <param name="sender">
        /// The event sender.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        private void OnCurrentModelChanged(object sender, EventArgs e)
        {
            UpdateFromModel();
        }

        private void UpdateFromModel()
        {
            Model model = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            SendIsFitted(FittedModels.Contains(model));
        }

        /// <summary>
        /// Creates a value event out of the is fitted boolean value.
        /// </summary>
        /// <param name="isFitted">
        /// The fit.
        /// </param>
        private void SendIsFitted(bool isFitted)
        {
            SendToDisplays(isFitted ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        /// <summary>
        /// Listen to when the model actually becomes fitted when it's a hardware object provider.
        /// </summary>
        /// <param name="sender">
        /// The provider.
        /// </param>
        /// <param name="e">
        /// The event args.
        /// </param>
        private void OnIsFittedChanged(object sender, EventArgs e)
        {
            SendIsFitted(cardDriver.IsFitted);
        }
        #endregion Methods
    }

    internal class RoutedDomainNamesContext : RoutedDomainNamesServer.IContext
    {
        #region Fields

        /// <summary>
        ///     The card index of the BoardAPI.
        /// </summary>
        private readonly int cardNumber;

        #endregion Fields

        #region Constructors

        public RoutedDomainNamesContext(int cardNumber)
        {
            this.cardNumber = cardNumber;
        }
        #endregion Constructors

        #region Properties

        IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves
        {
            get { yield break; }
        }

        #endregion Properties

        #region Methods

        FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string name, int index)
        {
            return new FunctionId(name, AssignerRegularity.IOMap, cardNumber, index);
        }

        #endregion Methods
    }

    /// <summary>
    /// Returns a clear attention LEDs function for I/O, with an invoke function.
    /// </summary>
    internal sealed class InternalIOClearAttentionLeds
    {
        #region Fields

        /// <summary>
        ///     An invoke function for calling the clear attention leds function.
        /// </summary>
        private readonly ClearAttentionLedsParameterController controller;

        /// <summary>
        ///     The router card whose attention LEDs are cleared.
        /// </summary>
        private readonly Card041 routerCard;

        #endregion Fields

        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="InternalIOClearAttentionLeds" /> class.
        /// </summary>
        /// <param name="routerCard">Router card containing this function.</param>
        /// <param name="cardNumber">Position of router card.</param>
        public InternalIOClearAttentionLeds(Card041 routerCard, int cardNumber)
        {
            this.routerCard = routerCard;
            this.controller = new ClearAttentionLedsParameterController("ClearAttentionLeds",
                AssignerRegularity.IOMap, cardNumber, 0);
            AttachToNetParameter();
            GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(
                this.controller.GenericFunction as BoolGenericFunction);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        ///     Gets the parameter implementing this function.
        /// </summary>
        /// <value>
        ///     The controller created during construction.
        /// </value>
        public IControlsParameter<bool> Parameter
        {
            get { return controller; }
        }

        #endregion Properties

        #region Methods

        private void AttachToNetParameter()
        {
            // The parameter already exists on the card, so we do not create it here, just attach it.
            Parameter netParameter = routerCard.AttentionClearAll.NetParameter;
            if (netParameter != null)
            {
                netParameter.Attach(Parameter, ControlLevel.Read);
            }
        }

        #endregion Methods
    }

    /// <summary>
    /// Assigner function to access I/O settings
    /// </summary>
    internal sealed class RouterCardIOSettingsAssignerFunction : AssignerFunction
    {
        #region Static Fields

        /// <summary>
        ///     Trace source specific to this class, for filtering hardware status messages.
        /// </summary>
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("LocalIO.RouterCardIOSettingsAssignerFunction");

        #endregion Static Fields

        #region Fields
        /// <summary>
        /// The router card whose I/O settings are reported.
        /// </summary>
        private readonly Card041 routerCard;
        #endregion Fields
        #region Constructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="RouterCardIOSettingsAssignerFunction"/> class
        ///     and sets it up to send and receive values from the server.
        /// </summary>
        /// <param name="cardNumber">
        /// Router card index on host.
        /// </param>
        /// <param name="card">
        /// The router card.
        /// </param>
        public RouterCardIOSettingsAssignerFunction(int cardNumber, Card041 card)
            : base(
                "IOSettings",
                AssignerRegularity.IOMap,
                cardNumber,
                0,
                DisplayAs.VarLEDs,
                null,
                InputValidity.Any,
                OutputValidity.Any,
                DisplayUnits.DecimalInteger,
                LedColourType.GreenToRedThroughYellow,
                true)
        {
            this.routerCard = card;
            ListenForSettingsChanges();
            SendSettings();
        }
        #endregion Constructors

        #region Methods

        private void ListenForSettingsChanges()
        {
            AddSettingsListeners(this.routerCard.Adcs());
            AddSettingsListeners(this.routerCard.Dacs());
            AddSettingsListeners(this.routerCard.RensaviaInputPairs());
            AddSettingsListeners(this.routerCard.RensaviaOutputPairs());
        }

        private void AddSettingsListeners<T>(IEnumerable<CardIO<T>> settingsPackage)
        {
            foreach (var device in settingsPackage)
            {
                device.DeviceIO.SettingsChanged += OnSettingsChanged<T>;
            }
        }

        public void SendSettings()
        {
            SendToDisplays(new DevicesSettingsValueEventArgs(new[] { GetSettings() as DeviceSettings }));
        }

        public InternalIOSettings GetSettings()
        {
            return new InternalIOSettings
            {
                Adcs = this.routerCard.AdcSettings().ToArray(),
                Dacs = this.routerCard.DacSettings().ToArray(),
                RensaviaInputs = this.routerCard.RensaviaInputPairSettings().ToArray(),
                RensaviaOutputs = this.routerCard.RensaviaOutputPairSettings().ToArray()
            };
        }

        /// <summary>
        /// Takes any input to call server IO ports settings.
        /// Assumes any input required (link to client for UI)
        /// </summary>
        /// <param name="e">Any input event</param>
        protected override void Input(ValueEventArgs e)
        {
            Trace.TraceEvent(
                System.Diagnostics.TraceEventType.Information,
                0,
                "{0} got request to refresh",
                Id);
            if (e is DevicesSettingsValueEventArgs)
            {
                SendSettings();
            }
        }

        private void OnSettingsChanged<T>(object sender, SettingsEventArgs e)
        {
            SendSettings();
        }
        #endregion Methods
    }
}
