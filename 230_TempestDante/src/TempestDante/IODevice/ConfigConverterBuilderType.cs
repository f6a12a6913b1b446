/*
 * A shared MEF part, exported both as the TempestDante environment and as the primary client
 * provider. It limits browsing to Dante-enabled nodes and hands network activity to the imported
 * DialogTokenBuilderType. Each time the base reports a ConMon client change, it passes the client
 * to every metering publisher and raises ClientReady when a client exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.SolraLor;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Metering;

namespace PRIRORA.TempestDante.IODevice
{        
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(TempestDanteEnvironment))]
    [Export(typeof(IProvidesPrimaryClient))]
    sealed class ConfigConverterBuilderType : TempestDanteEnvironment, IProvidesPrimaryClient
    {
            /// <summary>
            /// One filter specification, built once and returned on every read of NodeFilters.
            /// </summary>
            readonly NodeFilterSpecification
          _nodeFilters = new NodeFilterSpecification(new[] { new NodeFilter(IsDanteEnabledNode) });

        private readonly ISpecifiesEnvironmentConfiguration _configuration;

        [Import] private DialogTokenBuilderType _activityHandler;

        [ImportMany] private IEnumerable<DeploymentAttributeBuilderType> _meteringPublishers;


        /// <summary>
        /// AllowDefault lets composition succeed with no configuration export, leaving the
        /// configuration null.
        /// </summary>
        [ImportingConstructor]
        private ConfigConverterBuilderType
            (NetManager environmentNetManager, MeteringServer meteringServer,
             [Import(AllowDefault = true)] ISpecifiesEnvironmentConfiguration configuration)
          : base(meteringServer)
        {
            _configuration = configuration;
        }


        public override string Name
        {
            get { return @"Tempest Dante I/O device client"; }
        }


        public override bool MeteringIsEnabled
        {
            get
            {
                // A missing configuration counts as enabled; a configuration reporting false
                // disables metering whatever the base says.
                return (null == _configuration || _configuration.MeteringIsEnabled)
                     && base.MeteringIsEnabled;
            }
        }


        public override NodeFilterSpecification NodeFilters
        {
            get { return _nodeFilters; }
        }


        protected override IHandlesNetworkActivity NetworkActivityHandler
        {
            get { return _activityHandler; }
        }


        protected override void HandleConMonClientChanged()
        {
            // The base runs first so ConMonClient already holds the new client when publishers
            // read it.
            base.HandleConMonClientChanged();

            // publish a reference to the client to each of the metering publishers.
            foreach (var publisher in _meteringPublishers)
            {
                // Publishers receive the reference even when it is null.
                publisher.RegisterReference(ConMonClient);
            }

            if (null != ConMonClient)
                RaiseClientReady();
        }


        // IProvidesPrimaryClient interface member(s).
        Client IProvidesPrimaryClient.Client
        {
            get { return ConMonClient; }
        }


        public event EventHandler ClientReady;


        void RaiseClientReady()
        {
            // The local copy keeps the handler list fixed for the invoke.
            var notifyConnectionInitialized = ClientReady;
			
			notifyConnectionInitialized?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Predicate behind the node filter; nodes whose device is not Dante-enabled are filtered
        /// out.
        /// </summary>
        static bool IsDanteEnabledNode
          (NodeSpecification specification)
        {
            return specification.Device.IsDanteEnabled;
        }
    }
}
