/*
 * Supplies the Dante environment as a single MEF-exported instance. It restricts browsed nodes to
 * Dante-enabled devices, gates metering on configuration, hands the imported network activity
 * handler to the base class and exposes the ConMon client. When the base class reports a ConMon
 * client change, every imported consumer is given the current client, and ClientAvailable is
 * raised if one exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SolteRen.Browsing;
using PRIRORA.UtilsLib;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.TempestDante.Metering;

namespace PRIRORA.TempestDante.IODevice
{
    // TempestDanteEnvironmentImpl has the job of actually implementing all the interface operations defined by
    // the TempestDanteEnvironment, and at the same time be able to maintain the static-like properties
    // of the TempestDanteEnvironment.
    // All operations are delegated to the single instance of TempestDanteEnvironmentImpl
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(TempestDanteEnvironment))]
    internal sealed class TempestDanteEnvironmentImpl : TempestDanteEnvironment, IProvidesConMonClient
    {
        private static TempestDanteEnvironmentImpl instance;
        private static readonly object InstanceLock = new object();

        /// <summary>
        /// Passes only nodes that are Device instances with IsDanteEnabled set; every other node is
        /// filtered out.
        /// </summary>
        private readonly NodeFilterSpecification nodeFilters = new NodeFilterSpecification(
            new NodeFilter[] { new NodeFilter(node => node is Device device && device.IsDanteEnabled) });

        /// <summary>
        /// Both imports are filled in by MEF after the constructor runs, so they are null until
        /// composition finishes.
        /// </summary>
        [Import] private NetworkActivityHandler networkActivityHandler;
        [ImportMany] private IEnumerable<DockingPaneSetDriveConverter> conMonClientConsumers;

        /// <summary>
        /// Private constructor to make sure you only get one instance of this class.
        /// </summary>
        private TempestDanteEnvironmentImpl()
        : base(Metering.MeteringServer.Instance)
        {
            // The constructor itself enforces a single instance: a second construction throws
            // instead of replacing the stored instance.
            lock (InstanceLock)
            {
                if (instance != null)
                {
                    throw new InvalidOperationException($"{GetType()} has already been initialised");
                }
                instance = this;
            }
        }

        internal static TempestDanteEnvironmentImpl Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    PriroraAssert.Assert(instance != null, "TempestDanteEnvironment Instance used before construction.");
                    return instance;
                }
            }
        }

        /// <summary>
        /// Metering counts as enabled only when both the configuration flag and the base class
        /// allow it.
        /// </summary>
        public override bool MeteringIsEnabled => EnvironmentConfigurationSpecifier.Instance.MeteringIsEnabled && base.MeteringIsEnabled;

        public override NodeFilterSpecification NodeFilters => nodeFilters;
        protected override IHandlesNetworkActivity NetworkActivityHandler => networkActivityHandler;

        protected override void HandleConMonClientChanged()
        {
            base.HandleConMonClientChanged();

            foreach (DockingPaneSetDriveConverter consumer in conMonClientConsumers)
            {
                // Every consumer receives the current client, which may be null, so consumers are
                // also updated when the client goes away.
                consumer.ReplacePage(DanteAPI.ConMonClient);
            }

            if (DanteAPI.ConMonClient != null)
                OnClientAvailable();
        }

        Client IProvidesConMonClient.Client => DanteAPI.ConMonClient;
        public event EventHandler ClientAvailable;

        private void OnClientAvailable()
        {
            ClientAvailable?.Invoke(this, EventArgs.Empty);
        }

        bool IProvidesConMonClient.ClientIsAvailable => DanteAPI.ConMonClientExists;
    }
}
