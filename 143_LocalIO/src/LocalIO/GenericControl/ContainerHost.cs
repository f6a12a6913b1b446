/*
 * Holds the per-card helpers that the function loader creates for each router card. ADC parameter
 * slots are built for up to sixteen ADCs, and each slot is paired with one ADC of the I/O card.
 * The routing context supplies function ids for the card's routing server. The attention-LED
 * function links a bool controller to the card's clear-all parameter and to the global clear-all
 * function. The I/O settings function sends a full snapshot of all ADC, DAC and RENSAVIA settings
 * whenever any of them changes or a refresh is requested.
 */
namespace LocalIO.GenericControl
{
    using PRIRORA.RouterCard.GenericControl;
    using PRIRORA.IOCard;
    using System.Linq;

    /// <summary>
    /// Local I/O user assigner functions.
    /// </summary>
    internal sealed class AdcControlSlots
    {
        /// <summary>
        /// Builds assigner functions for a card
        /// </summary>
        /// <param name="device">Device driver</param>
        /// <param name="cardNumber">Card number</param>
        public AdcControlSlots(CardDriver device, int cardNumber)
        {
            // Zip stops at the shorter sequence, so slot numbers follow ADC order (the first ADC
            // gets slot 1) and ADCs beyond the sixteenth get no slot; on a card with 8 ADCs, only
            // slots 1 to 8 get an ADC attached.
            foreach (
                var pair in
                BuildSlots(cardNumber)
                    .Zip(device.Adcs, (slot, adc) => new
                    {
                        slot = slot,
                        adc = adc
                    })
                )
            {
                pair.slot.AttachAdc(pair.adc);
            }
        }

        private static System.Collections.Generic.IEnumerable<
            AdcParametersControlSlot>
            BuildSlots(int cardNumber)
        {
            // Slots are numbered from 1, not 0, and the sequence is lazy, so each slot is
            // constructed only when Zip pulls it.
            return System.Linq.Enumerable.Select(
                System.Linq.Enumerable.Range(1, 16),
                    ioNumber => new AdcParametersControlSlot(
                        PRIRORA.NetworkTypes.AssignerRegularity.Router, cardNumber, 0, ioNumber)
                    );
        }
    }

    /// <summary>
    /// Routing context for one card: it reports no slave servers and builds function ids under the
    /// Router regularity with this card's number.
    /// </summary>
    internal class RoutingContext : PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedDomainNamesServer.IContext
    {
        private readonly int cardNumber;

        public RoutingContext(int cardNumber)
        {
            this.cardNumber = cardNumber;
        }

        System.Collections.Generic.IEnumerable<PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedDomainNamesServer> PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedDomainNamesServer.IContext.Slaves
        {
            get
            {
                // Yields an empty sequence, so this server has no slave servers beneath it.
                yield break;
            }
        }

        PRIRORA.NetworkTypes.FunctionId PRIRORA.ConsoleRouting.RemoteClientSupport.RoutedDomainNamesServer.IContext.BuildFunctionId(string name, int index)
        {
            // Only name and index vary; regularity and card number are fixed, so the same name and
            // index on two cards still give different ids.
            return new PRIRORA.NetworkTypes.FunctionId(name, PRIRORA.NetworkTypes.AssignerRegularity.Router, cardNumber, index);
        }
    }

    /// <summary>
    /// Assigner function for clearing attention LEDs.
    /// </summary>
    internal sealed class ClearAttentionLedsFunction
    {
        private readonly PRIRORA.RouterCard.Card041 routerCard;
        private readonly PRIRORA.IODevice.GenericControl.ClearAttentionLedsParameterController controller;

        /// <summary>
        /// The controller must exist before AttachToNetParameter runs, because that method reads it
        /// through ControlsParameter.
        /// </summary>
        public ClearAttentionLedsFunction(
            PRIRORA.RouterCard.Card041 routerCard, int cardNumber)
        {

            this.routerCard = routerCard;

            this.controller = new PRIRORA.IODevice.GenericControl.ClearAttentionLedsParameterController(
                    "ClearAttentionLeds",
                    PRIRORA.NetworkTypes.AssignerRegularity.Router,
                    cardNumber, 0);

            AttachToNetParameter();

            // Registers the controller's generic function with the global clear-all singleton,
            // cast with as to a bool function; if it is not a bool function, the cast yields null.
            PRIRORA.BulkIO.GenericControl.Functions.GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction((this.controller.GenericFunction as PRIRORA.GenericFunctionLib.BoolGenericFunction));
        }

        public PRIRORA.SolraLor.Parameters.IControlsParameter<bool> ControlsParameter
        {
            get { return controller; }
        }

        private void AttachToNetParameter()
        {
            var netParameter = this.routerCard.AttentionClearAll.NetParameter;

            // A card without a clear-all net parameter is skipped here, but the constructor still
            // registers with the global clear-all function.
            if (netParameter != null)
            {
                netParameter.Attach(ControlsParameter, PRIRORA.SolraLor.Permissions.ControlLevel.Owner);
            }
        }
    }

    /// <summary>
    /// Assigner function for I/O settings input and output.
    /// </summary>
    internal sealed class RouterCardIOSettingsAssignerFunction : PRIRORA.AssignerLib.AssignerFunction
    {
        private readonly PRIRORA.RouterCard.Card041 routerCard;

        public RouterCardIOSettingsAssignerFunction(int cardNumber, PRIRORA.RouterCard.Card041 routerCard)
            : base(
            "IOSettings",
            PRIRORA.NetworkTypes.AssignerRegularity.Router, cardNumber, 0,
            PRIRORA.NetworkTypes.DisplayAs.Card041IoConnectorSettings,
            null,
            PRIRORA.NetworkTypes.InputValidity.IOSettings,
            PRIRORA.NetworkTypes.OutputValidity.IOSettings,
            PRIRORA.NetworkTypes.DisplayUnits.CardIONumberofCardIO)
        {
            // Must be set before the handlers are attached and the first snapshot is sent, since
            // both read the card's I/O lists.
            this.routerCard = routerCard;

            // Add I/O settings changed event handlers.
            AddSettingsChangedHandlers();

            // Send card I/O settings update.
            SendSettings();
        }

        private static readonly PRIRORA.Severity.SeverityTraceSource Log =
               new PRIRORA.Severity.SeverityTraceSource("LocalIO.RouterCardIOSettingsAssignerFunction");

        private void AddSettingsChangedHandlers()
        {
            AddSettingsChangedHandlers(routerCard.Adcs());
            AddSettingsChangedHandlers(routerCard.Dacs());
            AddSettingsChangedHandlers(routerCard.RensaviaInputPairs());
            AddSettingsChangedHandlers(routerCard.RensaviaOutputPairs());
        }

        private void AddSettingsChangedHandlers<TSettings>(
            System.Collections.Generic.IEnumerable<PRIRORA.IOCard.CardIO<TSettings>> cardIOs)
        {
            foreach (var cardIO in cardIOs)
            {
                // A change on any single I/O resends the whole card snapshot, not just that I/O.
                cardIO.DeviceIO.SettingsChanged += OnSettingsChanged<TSettings>;
            }
        }

        public void SendSettings()
        {
            // The snapshot is wrapped in a one-element DeviceSettings array holding this card's
            // settings.
            SendToDisplays(
                new PRIRORA.NetworkTypes.IODevice.DevicesSettingsValueEventArgs(
                    new PRIRORA.NetworkTypes.IODevice.DeviceSettings[] { GetSettings() }));
        }

        /// <summary>
        /// Each array is filled by enumerating the card's settings at call time, one list after
        /// another: ADCs, DACs, RENSAVIA inputs, then outputs.
        /// </summary>
        public PRIRORA.NetworkTypes.IODevice.InternalIOSettings GetSettings()
        {
            return new PRIRORA.NetworkTypes.IODevice.InternalIOSettings
            {
                Adcs = routerCard.AdcSettings().ToArray(),
                Dacs = routerCard.DacSettings().ToArray(),
                RensaviaInputs = routerCard.RensaviaInputPairSettings().ToArray(),
                RensaviaOutputs = routerCard.RensaviaOutputPairSettings().ToArray()
            };
        }

        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
        {

            // Every input is logged as a refresh request, but only DevicesSettingsValueEventArgs
            // triggers a resend; other inputs are logged and dropped.
            Log.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                "{0} got request to refresh", base.Id);

            if (e is PRIRORA.NetworkTypes.IODevice.DevicesSettingsValueEventArgs)
            {
                SendSettings();
            }

        }

        private void OnSettingsChanged<TSettings>(object sender, PRIRORA.IODevice.SettingsEventArgs e)
        {
            SendSettings();
        }
    }
}
