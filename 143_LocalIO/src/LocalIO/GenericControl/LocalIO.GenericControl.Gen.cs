/*
 * Wires each local I/O router card into the control system. A composition-exported bootstrap
 * component walks every router card host from the internal I/O driver. For each host it creates
 * assigner functions and parameter bindings for the card's first hosted I/O card and for the
 * router card, then builds a router over the card's DSP inputs and outputs. The functions
 * subscribe to card and device events in their constructors and push values to the displays.
 * Values arriving from the displays are applied back to the card, either as per-I/O settings or as
 * a shared DAC gain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IOCard;
using PRIRORA.IOCard.Adc;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.GenericControl;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.LocalIO;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.GenericControl;
using PRIRORA.RouterCard.GenericControl.Functions;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.ConsoleRouting;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.DspIO;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Diagnostics;
using System.ComponentModel.Composition;


namespace LocalIO.GenericControl
{
    /// <summary>
    /// Applies changed I/O settings to the router card and reports settings changes to the displays.
    /// </summary>
    #pragma warning disable 108 // new keyword hiding
    #pragma warning disable 114 // new keyword hiding
    internal sealed class RouterCardIOSettingsChangeFunction 
      : AssignerFunction
    {
        /// <summary>
        /// Router card whose ADCs, DACs and Rensavia pairs are watched, and to which incoming
        /// per-I/O settings are applied.
        /// </summary>
        private readonly Card041 card;


        /// <summary>
        /// Shared by all instances and used only to log failures to apply settings.
        /// </summary>
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("LocalIO.ChangeRouterCardIoSettingsAssignerFunction");

        /// <summary>
        /// Registered as static function "IOSettingsChange" at index 0, with this card's number as
        /// the instance. Subscriptions are made in the constructor, so changes are forwarded from
        /// the moment the function exists.
        /// </summary>
        public RouterCardIOSettingsChangeFunction(int instance, Card041 card)
          : base("IOSettingsChange", AssignerRegularity.Static, instance, 0, DisplayAs.Binary, null, InputValidity.Accept,
          OutputValidity.Accept, DisplayUnits.Unknown, LedColourType.Digital, true)
        {
            this.card = card;

            // Each ADC, DAC and RENSAVIA pair gets its own handler. Every settings change is sent to
            // the displays with that I/O's index on the card.
            SubscribeToSettingsChanges(this.card.Adcs());
            SubscribeToSettingsChanges(this.card.Dacs());
            SubscribeToSettingsChanges(this.card.RensaviaInputPairs());
            SubscribeToSettingsChanges(this.card.RensaviaOutputPairs());
        }

        /// <summary>
        /// Generic over the settings type so one body serves every I/O kind. Each lambda captures
        /// its own loop element, so the index sent is the IndexOnCard of the I/O that raised the
        /// event.
        /// </summary>
        private void SubscribeToSettingsChanges<TSettings>(IEnumerable<CardIO<TSettings>> c)
        {
            foreach (var e in c)
            {
                e.DeviceIO.SettingsChanged += (changedEventIo, changedEventArgs) =>
                {
                    SendToDisplays(new DeviceIOSettingsValueEventArgs
                    {
                        SettingsIndex = e.IndexOnCard,
                        Settings = changedEventArgs.Settings
                    });
                };
            }
        }

        /// <summary>
        /// Only DeviceIOSettingsValueEventArgs is acted on; any other event type is ignored. A
        /// false result from TryApplyIOSettings reports an error to the user and the trace without
        /// throwing. An exception is reported the same way and then propagates to the caller.
        /// </summary>
        protected override void Input(ValueEventArgs valueEventArgs)
        {
            var v = valueEventArgs as DeviceIOSettingsValueEventArgs;
            if (v != null)
            {
                try
                {
                    if (!card.TryApplyIOSettings(v.SettingsIndex, v.Settings))
                    {
                        SendMessage(new ErrorMsgEventArgs(
                            "Failed to apply settings to device."));
                        Trace.TraceEvent(TraceEventType.Error, 0, "Failed to apply settings to device");
                    }
                }
                catch (Exception e)
                {
                    SendMessage(new ErrorMsgEventArgs(
                        "Failed to apply settings to device."));
                    Trace.TraceEvent(TraceEventType.Error, 0, "Failed to apply settings to device with {0}", e);
                    // A bare throw keeps the original stack trace for the caller.
                    throw;
                }
            }
        }
    }
    #pragma warning restore 108 // new keyword hiding
    #pragma warning restore 114 // new keyword hiding
}
namespace LocalIO.GenericControl
{
    /// <summary>
    /// Assigns the DAC gain to all DACs on the router card.
    /// </summary>
    #pragma warning disable 108 // new keyword hiding
    #pragma warning disable 114 // new keyword hiding
    internal sealed class RouterCardDacGainFunction 
      : MultiDacGainFunction
    {
        private readonly Card041 card;

        /// <summary>
        /// Initialises a new instance of the <see cref="RouterCardDacGainFunction"/> class.
        /// </summary>
        /// <param name="card">The router card.</param>
        /// <param name="instance">The instance.</param>
        public RouterCardDacGainFunction(Card041 card, int instance)
          : base("DacGain", AssignerRegularity.Static, instance, 0)
        {
            this.card = card;
        }

        /// <summary>
        /// Builds one DacSettings with only Gain set and applies that same object to every DAC on
        /// the card. All DACs therefore share one gain: a current real value of -6 gives each DAC a
        /// Gain of -6.
        /// </summary>
        protected override void UpdateHardware()
        {
            DacSettings dacSettings = new DacSettings
                                          {
                                              Gain = CurrentRealValue.RealValue,
                                          };

            foreach (var a in card.Dacs())
            {
                a.ApplySettings(dacSettings);
            }
        }
    }
    #pragma warning restore 108 // new keyword hiding
    #pragma warning restore 114 // new keyword hiding
}
namespace LocalIO.GenericControl
{
    /// <summary>
    /// Firmware Version Assigner Function
    /// </summary>
    #pragma warning disable 108 // new keyword hiding
    #pragma warning disable 114 // new keyword hiding
    internal sealed class FirmwareVersionFunction
      : OutputOnlyAssignerFunction
    {
        private readonly CardDriver card;
        /// <summary>
        /// Card number, used both in the function id and in the version data sent to the displays.
        /// </summary>
        private readonly int instance;

        /// <summary>
        /// Subscribes to the fitted and firmware-version events, then sends the current version
        /// once, so the displays get a value before any event fires.
        /// </summary>
        public FirmwareVersionFunction(int instance, CardDriver card)
          : base("Firmware", AssignerRegularity.Static, instance, 0, DisplayAs.String, null)
        {
            this.card = card;
            this.instance = instance;

            this.card.IsFittedChanged += OnIsFittedChanged;
            this.card.FirmwareVersionChanged += OnFirmwareVersionChanged;
            UpdateVersion();
        }

        private void OnIsFittedChanged(object sender, EventArgs e)
        {
            UpdateVersion();
        }

        private void OnFirmwareVersionChanged(object sender, EventArgs e)
        {
            UpdateVersion();
        }

        private void UpdateVersion()
        {
            // When the card is not fitted, nothing is sent. A card going from fitted to unfitted
            // produces no version update here.
            if (!card.IsFitted)
            {
                return;
            }

            // The version data builder is reached through the static DspDriver on RouterCardHost,
            // not through this card.
            IOFirmwareUpdater soundEngineFwUpdater = RouterCardHost.DspDriver.IoFirmwareUpdater;

            // A single-entry list describing the card as "Internal I/O" with its firmware version.
            // The instance number is passed both to the component info and to the builder.
            VersionData[] versionData =
                {
                    soundEngineFwUpdater.VersionDataBuilder.Get023VersionData(
                            new VersionedComponentInfo(
                            "Internal I/O",
                            card.FirmwareVersion,
                            instance,
                            0,
                            true),
                            instance),
            };

            SendToDisplays(new VersionListValueEventArgs(versionData));
        }
    }
    #pragma warning restore 108 // new keyword hiding
    #pragma warning restore 114 // new keyword hiding
}
namespace LocalIO.GenericControl
{
    /// <summary>
    /// Reports whether the card is fitted.
    /// </summary>
    #pragma warning disable 108 // new keyword hiding
    #pragma warning disable 114 // new keyword hiding
    internal sealed class IsFittedFunction 
      : OutputOnlyAssignerFunction
    {
        private readonly CardDriver card;

        /// <summary>
        /// The fitted event is subscribed only on a console, real or pretended. Elsewhere the
        /// function reports "fitted" once and never updates afterwards.
        /// </summary>
        public IsFittedFunction(int instance, CardDriver card)
          : base("IsFitted", AssignerRegularity.Static, instance, 0, DisplayAs.Gate, null)
        {
            this.card = card;

            // Don't report the actual result unless we're on, or pretending to be on, a console.
            if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
            {
                card.IsFittedChanged += OnIsFittedChanged;
                SendFitted(card.IsFitted);
            }
            else
            {
                SendFitted(true);
            }
        }

        private void SendFitted(bool isFitted)
        {
            // The fitted state is shown as an LED: fitted maps to On, not fitted to Off.
            SendToDisplays(isFitted ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        private void OnIsFittedChanged(object sender, EventArgs e)
        {
            SendFitted(card.IsFitted);
        }
    }
    #pragma warning restore 108 // new keyword hiding
    #pragma warning restore 114 // new keyword hiding
}
namespace LocalIO.GenericControl
{
    /// <summary>
    /// Connects sixteen ADC parameter slots to the driver's ADCs. The binding keeps no references;
    /// the slots hold the connection.
    /// </summary>
    internal sealed class AdcParametersBinding
    {

        /// <summary>
        /// Zip pairs slots and ADCs in order and stops at the shorter sequence. ADCs past the
        /// sixteenth get no slot. With fewer than sixteen ADCs, the remaining channels are left
        /// unattached.
        /// </summary>
        public AdcParametersBinding(CardDriver driver, int instance)
        {
            foreach (
                var slotAndAdc in
                    BuildAdcSlots(instance).Zip(driver.Adcs, (a, b) => new {slot = a, adc = b}))
            {
                slotAndAdc.slot.AttachAdc(slotAndAdc.adc);
            }
        }

        /// <summary>
        /// Channel numbers are 1-based: Range(1, 16) yields channels 1 to 16, each a static slot at
        /// index 0 for this instance. The sequence is lazy, so slots are only created as Zip
        /// enumerates them.
        /// </summary>
        private static IEnumerable<AdcParametersControlSlot> BuildAdcSlots(int instance)
        {
            return Enumerable.Range(1, 16).Select(
                adcChannel =>
                new AdcParametersControlSlot(AssignerRegularity.Static, instance, 0, adcChannel));
        }
    }
}
namespace LocalIO.GenericControl
{
    /// <summary>
    /// Provides a context interface for constructing the router for local IO
    /// </summary>
    #pragma warning disable 108 // new keyword hiding
    #pragma warning disable 114 // new keyword hiding
    internal class LocalIORouterContext 
      : RoutedDomainNamesServer.IContext
    {
        /// <summary>
        /// Card number placed into every function id this context builds.
        /// </summary>
        private readonly int instance;

        public LocalIORouterContext(int instance)
        {
            this.instance = instance;
        }

        /// <summary>
        /// This router has no slaves, so the iterator yields an empty sequence.
        /// </summary>
        IEnumerable<RoutedDomainNamesServer> RoutedDomainNamesServer.IContext.Slaves
        {
#pragma warning disable 108 // new keyword hiding
#pragma warning disable 114 // new keyword hiding
            get
#pragma warning restore 108 // new keyword hiding
#pragma warning restore 114 // new keyword hiding
            {
                yield break;
            }
        }

        /// <summary>
        /// Router function ids are static, belong to this card's instance, and use the index the
        /// router supplies.
        /// </summary>
        FunctionId RoutedDomainNamesServer.IContext.BuildFunctionId(string name, int index)
        {
            return new FunctionId(name, AssignerRegularity.Static, instance, index);
        }
    }
    #pragma warning restore 108 // new keyword hiding
    #pragma warning restore 114 // new keyword hiding
}
namespace LocalIO.GenericControl
{
    /// <summary>
    /// Clears attention leds.
    /// </summary>
    #pragma warning disable 108 // new keyword hiding
    #pragma warning disable 114 // new keyword hiding
    internal sealed class ClearAttentionLedsBinding
    {
        private readonly Card041 card;
        private readonly ClearAttentionLedsParameterController controller;

        /// <summary>
        /// The controller is created before AttachToParameter runs, because attaching uses it. It
        /// is also registered with the global clear-all function, so a global clear reaches this
        /// card.
        /// </summary>
        public ClearAttentionLedsBinding(Card041 card, int instance)
        {
            this.card = card;
            controller = new ClearAttentionLedsParameterController
                            ("ClearAttentionLeds", AssignerRegularity.Static, instance, 0);
            AttachToParameter();
            GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(
                controller.GenericFunction as BoolGenericFunction);
        }

        public IControlsParameter<bool> Controller
        {
            get
            {
                return controller;
            }
        }

        private void AttachToParameter()
        {
            var parameter = card.AttentionClearAll.NetParameter;
            // When the card exposes no network parameter, nothing is attached, but the controller
            // is still registered globally.
            if (parameter != null)
            {
                parameter.Attach(Controller, ControlLevel.Standard);
            }
        }
    }
    #pragma warning restore 108 // new keyword hiding
    #pragma warning restore 114 // new keyword hiding
}
namespace LocalIO.GenericControl
{
    /// <summary>
    /// Provides an assigner function which returns the router card settings
    /// </summary>
    #pragma warning disable 108 // new keyword hiding
    #pragma warning disable 114 // new keyword hiding
    internal sealed class RouterCardIOSettingsFunction 
      : AssignerFunction
    {
        private readonly Card041 card;


        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("LocalIO.RouterCardIOSettingsAssignerFunction");

        /// <summary>
        /// Subscribes first and then sends a full snapshot, so the displays start with the current
        /// settings and every later change triggers a fresh snapshot.
        /// </summary>
        public RouterCardIOSettingsFunction(int instance, Card041 card)
          : base(
            "IOSettings",
            AssignerRegularity.Static,
            instance,
            0,
            DisplayAs.Binary,
            null,
            InputValidity.Accept,
            OutputValidity.Accept,
            DisplayUnits.Unknown,
            LedColourType.Digital,
            true)
        {
            this.card = card;

            SubscribeToSettingsChanges();

            // Build IO settings and banzai
            RefreshDisplays();
        }

        private void SubscribeToSettingsChanges()
        {
            Subscribe(card.Adcs());
            Subscribe(card.Dacs());
            Subscribe(card.RensaviaInputPairs());
            Subscribe(card.RensaviaOutputPairs());
        }

        private void Subscribe<TSettings>(IEnumerable<CardIO<TSettings>> c)
        {
            foreach (var e in c)
            {
                // The handler is subscribed as a method group. Any change on any ADC, DAC or
                // Rensavia pair rebuilds and sends the whole card snapshot, not just the changed
                // item.
                e.DeviceIO.SettingsChanged += OnSettingsChanged<TSettings>;
            }
        }

        /// <summary>
        /// Sends the current router card settings to the displays.
        /// </summary>
        public void RefreshDisplays()
        {
            SendToDisplays(
                new DevicesSettingsValueEventArgs(
                    new DeviceSettings[] { BuildSettings() }));
        }

        /// <summary>
        /// Every input is traced. Only a DevicesSettingsValueEventArgs is treated as a request,
        /// answered by resending the current snapshot; its content is not used.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "{0} got request to refresh", Id);

            if (e is DevicesSettingsValueEventArgs)
            {
                RefreshDisplays();
            }
        }

        private void OnSettingsChanged<TSettings>(object c, SettingsEventArgs e)
        {
            RefreshDisplays();
        }

        /// <summary>
        /// Builds the router card settings from the state of the class
        /// </summary>
        /// <returns></returns>
        public InternalIOSettings BuildSettings()
        {
            // Each settings sequence is turned into an array, so the snapshot holds values taken
            // at this moment rather than deferred queries on the card.
            return new InternalIOSettings
                       {
                           Adcs = card.AdcSettings().ToArray(),
                           Dacs = card.DacSettings().ToArray(),
                           RensaviaInputs = card.RensaviaInputPairSettings().ToArray(),
                           RensaviaOutputs = card.RensaviaOutputPairSettings().ToArray()
                       };
        }
    }
    #pragma warning restore 108 // new keyword hiding
    #pragma warning restore 114 // new keyword hiding
}
namespace LocalIO.GenericControl
{
    /// <summary>
    /// Creates the assigner functions and the router for each local I/O router card.
    /// </summary>
    [Export(typeof (IServerBootstrapComponent))]
    #pragma warning disable 108 // new keyword hiding
    #pragma warning disable 114 // new keyword hiding
    internal class LocalIOBootstrapComponent
      : IServerBootstrapComponent
    {
        /// <summary>
        /// Built by composition with the driver and the router factory. For each router card host,
        /// the functions are created before the router.
        /// </summary>
        [ImportingConstructor]
        private LocalIOBootstrapComponent(InternalIODriver soundEngine, RoutedDomainNamesServer.Factory factory)
        {
            foreach (var card in soundEngine.RouterCardHosts)
            {
                CreateFunctions(card);
                CreateRouter(card, factory);
            }
        }

        private static void CreateFunctions(RouterCardHost card)
        {
            var routerCard = card.RouterCard;
            CardDriver firstSlot /* I/O slot */;
            try
            {
                // The first hosted I/O card is taken as the I/O slot. If indexing fails, for
                // example because the collection is empty, the exception propagates and stops the
                // bootstrap.
                firstSlot = routerCard.HostedIOCards[0];
            }
            catch (Exception)
            {
                throw;
            }
            // The card number is the instance for every function and binding below, so all ids for
            // one card share it.
            var num = card.CardNumber;
            // The created objects are not stored here; they act through the event subscriptions
            // and registrations made in their constructors.
            new IsFittedFunction(num, firstSlot);
            new FirmwareVersionFunction(num, firstSlot);
            new AdcParametersBinding(firstSlot, num);
            new RouterCardIOSettingsFunction(num, routerCard);
            new RouterCardIOSettingsChangeFunction(num, routerCard);
            new RouterCardDacGainFunction(routerCard, num);
            new ClearAttentionLedsBinding(routerCard, num);
        }

        private static void CreateRouter(RouterCardHost card, RoutedDomainNamesServer.Factory factory)
        {
            var context = new LocalIORouterContext(card.CardNumber);

            // The keys are copied into arrays so that building the route points and registering
            // them enumerate the same order.
            var inputDsps = card.ConnectorDspIORange.InputComponentDomainsByDspSource.Keys.ToArray();
            var outputDsps = card.ConnectorDspIORange.OutputComponentDomainsByDspDest.Keys.ToArray();

            // Route points are numbered from 1 in key order. For inputs A, B and C the points are
            // 1, 2 and 3.
            IEnumerable<NamedRoutePoint> inputRoutePoints = inputDsps.Select((source, index) => NamedRoutePoint.BuildFromRoutable(source, index + 1));
            IEnumerable<NamedRoutePoint> outputRoutePoints = outputDsps.Select((dest, index) => NamedRoutePoint.BuildFromRoutable(dest, index + 1));

            var router = factory.Build(context, inputRoutePoints, outputRoutePoints, null);

            // Registration uses the same 1-based numbering as the route points, so A, B and C
            // register as 1, 2 and 3 and each matches its NamedRoutePoint.
            int j = 1;
            foreach (var source in inputDsps)
            {
                router.RegisterRoutingSource(source, j++);
            }

            // Reset to 1 because destinations are numbered independently of sources.
            j = 1;
            foreach (var dest in outputDsps)
            {
                router.RegisterRoutingDest(dest, j++);
            }
        }
    }
    #pragma warning restore 108 // new keyword hiding
    #pragma warning restore 114 // new keyword hiding
}
