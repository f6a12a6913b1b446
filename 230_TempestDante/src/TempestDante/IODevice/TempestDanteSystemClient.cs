/*
 * Shared MEF-exported environment that ties TempestDante to the Dante connection monitoring client
 * and the metering server. Its private constructor registers it as a ConMon client provider and
 * records it as the single static instance, throwing if one already exists; Instance asserts that
 * construction came first. When the ConMon client changes, each imported device registrar is
 * pointed at the new client, and ClientAvailable is raised only when that client is non-null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;

#nullable enable
namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Exposes Tempest Dante I/O Device's configuration to the rest of TempestDante
    /// in an abstract manner.
    /// </summary>
    [Export(typeof(TempestDanteEnvironment))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class TempestDanteSystemClient
        : TempestDanteEnvironment, IProvidesConMonClient
    {
        /// <summary>
        /// MEF fills these field imports after construction, so both are null inside the
        /// constructor; HandleConMonClientChanged dereferences deviceRegistrars with the
        /// null-forgiving operator and so depends on composition having finished.
        /// </summary>
        [Import] private DeviceMemoryTracker? deviceMemoryTracker;
        [ImportMany] private IEnumerable<ConMonDeviceRegistrar>? deviceRegistrars;

        private TempestDanteSystemClient()
            : base(MeteringServer.Instance)
        {
            ConMonClientProvider.Instance.RegisterProvider(this);

            // Holding the lock makes the check and the assignment one step, so two concurrent
            // constructions cannot both become the instance.
            lock (InstanceLock)
            {
                if (s_environment != null)
                {
                    throw new InvalidOperationException(
                        GetType() + " has already been initialised");
                }

                s_environment = this;
            }
        }

        private static readonly object InstanceLock = new();
        private static TempestDanteSystemClient? s_environment;

        internal static TempestDanteSystemClient Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    PriroraAssert.Assert(s_environment != null,
                                     "TempestDanteEnvironment Instance used before construction.");

                    return s_environment!;
                }
            }
        }

        public override string Name => "Tempest Dante I/O device client";

        public override bool MeteringIsEnabled
        {
            get
            {
                // Metering needs both the global configuration switch and the base environment's
                // own check; the global switch is read first and short-circuits the base check
                // when off.
                if (!EnvironmentConfigurationSpecifier.Instance.MeteringIsEnabled)
                {
                    return false;
                }

                return base.MeteringIsEnabled;
            }
        }

        /// <summary>
        /// Only nodes whose device reports IsDanteEnabled pass this filter; the static lambda
        /// captures no state.
        /// </summary>
        public override NodeFilterSpecification NodeFilters { get; } =
            new NodeFilterSpecification(
                new NodeFilter(static nodeSpecification => nodeSpecification.Device.IsDanteEnabled));

        /// <summary>
        /// Network activity goes to the imported memory tracker, which stays null until composition
        /// supplies it.
        /// </summary>
        protected override IHandlesNetworkActivity? NetworkActivityHandler => deviceMemoryTracker;

        protected override void HandleConMonClientChanged()
        {
            base.HandleConMonClientChanged();

            // Registrars are updated before the null check, so each one receives the new client
            // even when it is null; only the event is skipped in that case.
            foreach (var registrar in deviceRegistrars!)
            {
                registrar.ViewPath(ConMonClient);
            }

            if (ConMonClient is null)
            {
                return;
            }

            RaiseClientAvailable();
        }

        Client? IProvidesConMonClient.Client => ConMonClient;

        /// <summary>
        /// If we have a connection to the Dante device monitoring service
        /// when a new client is made available, this event will fire after
        /// the I/O devices are registered.
        /// </summary>
        public event EventHandler? ClientAvailable;

        private void RaiseClientAvailable()
        {
            ClientAvailable?.Invoke(this, EventArgs.Empty);
        }

        bool IProvidesConMonClient.ClientIsAvailable => ClientIsAvailable;
    }
}
