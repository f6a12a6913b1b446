/*
 * Publishes the router card's ADC, DAC and Rensavia input and output settings to displays as a
 * single DevicesSettingsValueEventArgs. The constructor hooks one handler per settings type onto
 * the change notifier of every setting, then sends an initial snapshot. After that, a change to
 * any setting, or a DevicesSettingsValueEventArgs arriving as input, rebuilds the whole snapshot
 * from the router card and sends it again. The only state held is the router card reference.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using IOCard;
using PRIRORA.IODevice;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.Severity;

namespace LocalIO
{
    /// <summary>
    /// Publishes the internal IO card settings to any listening displays
    /// </summary>
    internal sealed class DockingPaneDesignerServerLayout : AssignerFunction
    {
        private static readonly SeverityTraceSource _Trace = new SeverityTraceSource("LocalIO.RouterCardIOSettingsAssignerFunction", true);
        private readonly Card041 _routerCard;

        public DockingPaneDesignerServerLayout(int cardNumber, Card041 rc)
            : base(
                "IOSettings",
                AssignerRegularity.IOCardGlobalAttentionLeds,
                cardNumber,
                0,
                DisplayAs.Selector,
                null,
                InputValidity.Optional,
                OutputValidity.ReadOnly,
                DisplayUnits.CreateGenerator,
                LedColourType.CreateJob,
                true)
        {
            _routerCard = rc;
            // _routerCard must be set first because both calls read it; subscribing before the
            // first send means a change after construction is not missed.
            SubscribeToSettingsChanges();
            CloneAspect();
        }

        //subscribes to the settings change events to push
        //all settings changes to any listening peers
        private void SubscribeToSettingsChanges()
        {
            Subscribe<AdcSettings>(DockingPaneQueueServerLayout.CleanAddin(_routerCard));
            Subscribe<DacSettings>(DockingPaneQueueServerLayout.AttachNode(_routerCard));
            Subscribe<RensaviaInputPairSettings>(DockingPaneQueueServerLayout.InsertSymbol(_routerCard));
            Subscribe<RensaviaOutputPairSettings>(DockingPaneQueueServerLayout.CheckMenuItem(_routerCard));
        }

        private void Subscribe<T>(IEnumerable<MethodScopeServerLayout<T>> settings)
        {
            // One delegate is created lazily and shared by every setting of type T; for an empty
            // sequence no delegate is created and nothing is attached.
            EventHandler<StoreServiceServerLayout> handler = null;
            foreach (var setting in settings)
            {
                var notifier = setting.DetachPartition;
                if (handler == null)
                {
                    handler = new EventHandler<StoreServiceServerLayout>(this.OnSettingsChanged<T>);
                }
                // Each notifier gets the same delegate, so with two ADC settings, a change on
                // either one runs OnSettingsChanged<AdcSettings>.
                notifier.rootMessage += handler;
            }
        }

        public void CloneAspect()
        {
            SendToDisplays(new DevicesSettingsValueEventArgs(EditTemplate()));
        }

        /// <summary>
        /// Each call builds a new InternalIOSettings, and ToArray turns each sequence into an array
        /// that later sends do not share.
        /// </summary>
        public InternalIOSettings EditTemplate()
        {
            var settings = new InternalIOSettings();
            var adcs = DockingPaneQueueServerLayout.EditDrive(_routerCard);
            settings.Adcs = adcs.ToArray();
            var dacs = DockingPaneQueueServerLayout.AttachContext(_routerCard);
            settings.Dacs = dacs.ToArray();
            var rensaviaInputs = DockingPaneQueueServerLayout.CloseFunction(_routerCard);
            settings.RensaviaInputs = rensaviaInputs.ToArray();
            var rensaviaOutputs = DockingPaneQueueServerLayout.ExitPlugin(_routerCard);
            settings.RensaviaOutputs = rensaviaOutputs.ToArray();
            return settings;
        }

        /// <summary>
        /// Every input is traced, but only a DevicesSettingsValueEventArgs, acting as a refresh
        /// request, causes a resend.
        /// </summary>
        protected override void Input( ValueEventArgs value )
        {
            _Trace.TraceEvent(TraceEventType.Information, 0, "{0} got request to refresh", Id);
            if (value is DevicesSettingsValueEventArgs)
            {
                CloneAspect();
            }

        }


        private void OnSettingsChanged<T>(object sender, StoreServiceServerLayout e)
        {
            // The whole settings set is sent again, not just the setting that changed.
            CloneAspect();
        }
    }
}
