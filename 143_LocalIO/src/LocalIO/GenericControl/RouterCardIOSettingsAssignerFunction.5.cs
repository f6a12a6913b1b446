using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.IODevice;
using PRIRORA.IOCard;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.Severity;

namespace LocalIO.GenericControl
{
    /// <summary>
    /// Sends the settings of all adcs, dacs and RENSAVIA pairs to the displays whenever one of them
    /// changes or a refresh is requested.
    /// </summary>
    internal sealed class RouterCardIOSettingsAssignerFunction : AssignerFunction
    {
        private readonly Card041 routerCard;

        public RouterCardIOSettingsAssignerFunction(int cardNumber, Card041 routerCard) : base("IOSettings", AssignerRegularity.Project, cardNumber, 0, DisplayAs.MultiLineText, null, InputValidity.ZeroOrMore, OutputValidity.ZeroOrMore, DisplayUnits.None, LedColourType.None, true)
        {
            this.routerCard = routerCard;
            SubscribeToSettingsChanges();
            // The initial send happens after subscribing, so a change made in between is not lost.
            SendSettings();
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("LocalIO.RouterCardIOSettingsAssignerFunction");

        void SubscribeToSettingsChanges()
        {
            Subscribe(routerCard.Adcs());
            Subscribe(routerCard.Dacs());
            Subscribe(routerCard.RensaviaInputPairs());
            Subscribe(routerCard.RensaviaOutputPairs());
        }

        void Subscribe<TSettings>(IEnumerable<CardIO<TSettings>> cardIOs)
        {
            foreach (var cardIO in cardIOs)
            {
                // Any change on any IO resends the full settings of every IO on the card, not just
                // the one that changed.
                cardIO.DeviceIO.SettingsChanged += OnSettingsChanged<TSettings>;
            }
        }

        public void SendSettings()
        {
            // All four groups are wrapped in one settings entry, so the displays always get a full
            // snapshot.
            SendToDisplays(new DevicesSettingsValueEventArgs(new DeviceSettings[] { GetSettings() }));
        }

        public InternalIOSettings GetSettings()
        {
            return new InternalIOSettings
            {
                Adcs = routerCard.AdcSettings().ToArray(),
                Dacs = routerCard.DacSettings().ToArray(),
                RensaviaInputs = routerCard.RensaviaInputPairSettings().ToArray(),
                RensaviaOutputs = routerCard.RensaviaOutputPairSettings().ToArray()
            };
        }

        protected override void Input(ValueEventArgs e)
        {
            // Every input is traced, even those that do not lead to a resend.
            traceSource.TraceEvent(TraceEventType.Information, 0, "{0} got request to refresh", Id);

            // These messages are sent upon request from the user to refresh or by other triggering
            // events that require all device settings to be notified to the GUI.
            if (e is DevicesSettingsValueEventArgs)
            {
                SendSettings();
            }
        }

        /// <summary>
        /// The type parameter only lets one method serve every settings type; it is not used in the
        /// body.
        /// </summary>
        void OnSettingsChanged<TSettings>(object sender, SettingsEventArgs args)
        {
            SendSettings();
        }
    }
}
