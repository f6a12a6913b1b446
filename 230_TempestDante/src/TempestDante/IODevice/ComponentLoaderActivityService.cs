/*
 * A shared MEF part, exported both as the primary-client provider and as the environment, that
 * limits nodes to Dante-enabled devices. Each time the ConMon client changes, it unregisters the
 * new client's partition from every imported partition holder. It then raises ClientAvailable, but
 * only when a client is present. Metering follows the base setting unless the optional
 * configuration turns it off.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.SolraLor;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.Metering;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesPrimaryClient))]
    [Export(typeof(TempestDanteEnvironment))]
    internal sealed class ComponentLoaderActivityService : TempestDanteEnvironment, IProvidesPrimaryClient
    {
        private readonly ISpecifiesEnvironmentConfiguration optionsInstance;

        /// <summary>
        /// A node passes the filter only when its device reports Dante as enabled.
        /// </summary>
        private readonly NodeFilterSpecification currentFilter = new NodeFilterSpecification(
            new NodeFilter(node => node.Device.IsDanteEnabled));

        [Import]
        private OutlineProviderActivityService networkActivityHandler;

        [ImportMany]
        private IEnumerable<BookmarkAttributeActivityService> partitionHolders;

        [ImportingConstructor]
        private ComponentLoaderActivityService(
            NetManager netManager,
            MeteringServer meteringServer,
            [Import(AllowDefault = true)] ISpecifiesEnvironmentConfiguration options)
            : base(meteringServer)
        {
            // The import allows a default, so optionsInstance may be null.
            optionsInstance = options;
        }

        public override string Name => "Tempest Dante I/O device client";

        /// <summary>
        /// When options is null, `null != false` is true, so only an explicit false from the
        /// configuration turns metering off.
        /// </summary>
        public override bool MeteringIsEnabled => optionsInstance?.MeteringIsEnabled != false
                                                  && base.MeteringIsEnabled;

        public override NodeFilterSpecification NodeFilters => currentFilter;
        protected override IHandlesNetworkActivity NetworkActivityHandler => networkActivityHandler;

        protected override void HandleConMonClientChanged()
        {
            base.HandleConMonClientChanged();

            // This runs for every holder even when the new ConMonClient is null.
            foreach (var partitionHolder in partitionHolders)
            {
                partitionHolder.UnregisterPartition(ConMonClient);
            }

            // Subscribers are told only when a usable client exists.
            if (ConMonClient != null)
            {
                RaiseClientAvailable();
            }
        }

        Client IProvidesPrimaryClient.Client => ConMonClient;

        public event EventHandler ClientAvailable;

        /// <summary>
        /// Raising the event with no subscribers does nothing.
        /// </summary>
        private void RaiseClientAvailable() => ClientAvailable?.Invoke(this, EventArgs.Empty);
        bool IProvidesPrimaryClient.ClientIsAvailable => ClientIsAvailable;
    }
}
