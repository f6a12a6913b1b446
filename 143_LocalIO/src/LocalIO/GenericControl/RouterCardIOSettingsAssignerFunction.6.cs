#region using

using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.IOCard;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.Severity;

#endregion

namespace LocalIO.GenericControl
{
    /// <summary>
    /// Function that allows the iO settings of the internal IO to be read.
    /// </summary>
    internal sealed class RouterCardIOSettingsAssignerFunction : AssignerFunction
    {
        private static readonly SeverityTraceSource logger =
            new SeverityTraceSource("LocalIO.RouterCardIOSettingsAssignerFunction");

        private readonly Card041 routerCard;

        #region Constructors

        public RouterCardIOSettingsAssignerFunction(int miniInstanceNumber, Card041 routerCard)
            : base("IOSettings", AssignerRegularity.Local, miniInstanceNumber, 0)
        {
            this.routerCard = routerCard;
            // Events are hooked before the first send, so a change between the two still triggers
            // a resend.
            HookUpUpdatedEvents();
            SendAllIOs();
        }

        #endregion

        #region Methods

        private void HookUpUpdatedEvents()
        {
            // Hook up to each type in the router card and allow them to update our settings
            HookUpSettingsChanged(routerCard.Adcs());
            HookUpSettingsChanged(routerCard.Dacs());
            HookUpSettingsChanged(routerCard.RensaviaInputPairs());
            HookUpSettingsChanged(routerCard.RensaviaOutputPairs());
        }

        private void HookUpSettingsChanged<TSettings>(
            IEnumerable<CardIO<TSettings>> cardIOs)
        {
            foreach (var cardIO in cardIOs)
            {
                // Any change on any IO resends the full settings of every IO on the card, not just
                // the one that changed.
                cardIO.DeviceIO.SettingsChanged +=
                    OnSettingsChanged<TSettings>;
            }
        }

        /// <summary>
        /// Displays always receive one InternalIOSettings for the whole card, wrapped in a
        /// single-element array.
        /// </summary>
        public void SendAllIOs()
        {
            SendToDisplays(
                new DevicesSettingsValueEventArgs(new DeviceSettings[]
                {
                    BuildInternalIOSettings()
                }));
        }

        public InternalIOSettings BuildInternalIOSettings()
        {
            // Each array is a snapshot taken now; later changes reach displays only through
            // another send.
            return new InternalIOSettings
            {
                Adcs = routerCard.AdcSettings().ToArray(),
                Dacs = routerCard.DacSettings().ToArray(),
                RensaviaInputs = routerCard.RensaviaInputPairSettings().ToArray(),
                RensaviaOutputs = routerCard.RensaviaOutputPairSettings().ToArray()
            };
        }

        /// <summary>
        /// Handle the requests to refresh the device settings
        /// </summary>
        /// <param name="e">The event arguments, expected to be DevicesSettingsValueEventArgs</param>
        protected override void Input(ValueEventArgs e)
        {
            // We are just going to accept any command to refresh items
            logger.TraceEvent(TraceEventType.Information, 0,
                "{0} got request to refresh", Id);

            // Every input is logged, but only DevicesSettingsValueEventArgs triggers a refresh.
            var eventArgs = e as DevicesSettingsValueEventArgs;
            if (eventArgs != null)
            {
                SendAllIOs();
            }
        }

        private void OnSettingsChanged<TSettings>(
            object sender, PRIRORA.IODevice.SettingsEventArgs e)
        {
            SendAllIOs();
        }

        #endregion
    }
}
