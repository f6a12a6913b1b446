/*
 * Sets up the Tempest Dante I/O device environment and publishes its primary ConMon client. It
 * admits only nodes whose device is Dante enabled and routes network activity to the shared
 * BitmapTokenStubLoader. An optional configuration can switch metering off. When the ConMon client
 * changes, the base handling runs first, then every AspectTreeStubLoader receives the new client,
 * and ClientReady is raised only for a non-null client.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Property;
using PRIRORA.TempestDante.Metering;
using PRIRORA.TempestDante.Routing;
using PRIRORA.TempestDante.JalveVik;
using PRIRORA.TempestDante.JalveVik.ClockMasterNetwork;
using SolteRen;

namespace PRIRORA.TempestDante.IODevice
{
    [Export(typeof(TempestDanteEnvironment))]
    [Export(typeof(IProvidesPrimaryClient))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class StreamFactoryStubLoader : TempestDanteEnvironment, IProvidesPrimaryClient
    {
        private readonly PRIRORA.TempestDante.NodeFilterSpecification nodeFilters;

        /// <summary>
        /// MEF sets field imports after the constructor, so neither this field nor clientConsumers
        /// can be used during construction.
        /// </summary>
        [Import]
        private BitmapTokenStubLoader networkActivityHandler;
        
        [ImportMany]
        private IEnumerable<AspectTreeStubLoader> clientConsumers;
        private readonly ISpecifiesEnvironmentConfiguration configuration;

        [ImportingConstructor]
        private StreamFactoryStubLoader(NetManager netManager, MeteringServer meteringServer,
                                    [Import(AllowDefault = true)]
                                    ISpecifiesEnvironmentConfiguration environmentConfiguration)
                                    : base(meteringServer)
        {
            this.nodeFilters = new PRIRORA.TempestDante.NodeFilterSpecification(
                                            new PRIRORA.TempestDante.NodeFilter(IsDanteEnabledNode));
            this.configuration = environmentConfiguration;
        }

        public override string Name
        {
            get { return "Tempest Dante I/O device client"; }
        }

        public override bool MeteringIsEnabled
        {
            get
            {
                // The configuration can only veto metering: with no configuration, or one that
                // enables metering, the base setting decides.
                if (this.configuration != null && !this.configuration.MeteringIsEnabled)
                {
                    return false;
                }

                return base.MeteringIsEnabled;
            }
        }

        public override PRIRORA.TempestDante.NodeFilterSpecification NodeFilters
        {
            get { return this.nodeFilters; }
        }

        protected override IHandlesNetworkActivity NetworkActivityHandler
        {
            get { return this.networkActivityHandler; }
        }

        protected override void HandleConMonClientChanged()
        {
            base.HandleConMonClientChanged();

            foreach (AspectTreeStubLoader consumer in this.clientConsumers)
            {
                // Consumers are told even when the client is null, and all of them are updated
                // before ClientReady subscribers run.
                consumer.DisposeTemplate(ConMonClient);
            }

            if (ConMonClient != null)
            {
                OnClientReady();
            }
        }


        Client IProvidesPrimaryClient.Client
        {
            // May be null; ClientReady is raised when a non-null client becomes available.
            get { return base.ConMonClient; }
        }


        public event EventHandler ClientReady;

        private void OnClientReady()
        {
            ClientReady?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Filter predicate for nodeFilters; a node passes exactly when its device reports
        /// IsDanteEnabled.
        /// </summary>
        private static bool IsDanteEnabledNode(NodeSpecification node)
        {
            return node.Device.IsDanteEnabled;
        }
    }
}
