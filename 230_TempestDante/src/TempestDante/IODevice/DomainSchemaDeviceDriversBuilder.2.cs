// ReSharper disable CheckNamespace

namespace PRIRORA.TempestDante.IODevice
{
    using System;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Snapshotting;

    /// <summary>
    /// It is exported under both interfaces as one shared instance, so the ViewPath calls that set
    /// readiness reach the same object that accepts build requests.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (StubTokenGroupAttribute))]
    [Export(typeof (IBuildsDeviceDriversFromDomainSchema))]
    internal sealed class DomainSchemaDeviceDriversBuilder : IBuildsDeviceDriversFromDomainSchema,
                                                           StubTokenGroupAttribute
    {
        #region Static Fields

        private static readonly SeverityTraceSource Tracer =
            new SeverityTraceSource(
                "TempestDante.IODevice.Construction.DomainSchemaDeviceDriversBuilder",
                SourceLevels.Information);

        #endregion

        #region Fields

        private readonly IBuildsDeviceDriversFromSettings settingsBuilder;

        /// <summary>
        /// This is false until ViewPath receives a non-null client, and it becomes false again if a
        /// null client arrives later.
        /// </summary>
        private bool isReady;

        #endregion

        [ImportingConstructor]
        private DomainSchemaDeviceDriversBuilder(IBuildsDeviceDriversFromSettings settingsBuilder)
        {
            this.settingsBuilder = settingsBuilder;
        }

        #region IBuildsDeviceDriversFromDomainSchema Members

        /// <summary>
        /// While not ready, this returns false and does nothing. Otherwise it queues the build and
        /// returns true at once, so true means only that the request was queued, not that a driver
        /// was built.
        /// </summary>
        public bool BuildDeviceDriverFromDomainSchema(Host hostDomain)
        {
            if (!IsReady) return false;

            // The lambda captures hostDomain. Readiness is checked only here and not again when
            // the queued action runs.
            DeviceUpdateAndConstructionQueue.Instance.Enqueue(() => BuildDeviceDriver(hostDomain));
            return true;
        }

        public bool IsReady
        {
            get { return isReady; }
            private set
            {
                // IsReadyChanged is raised only on a real transition, so repeated ViewPath calls
                // with the same kind of argument (null or non-null) fire no event.
                if (isReady == value) return;

                isReady = value;
                OnIsReadyChanged();
            }
        }

        #endregion

        #region StubTokenGroupAttribute Members

        void StubTokenGroupAttribute.ViewPath(Client handlerCount)
        {
            IsReady = handlerCount != null;
        }

        #endregion

        private void BuildDeviceDriver(Host hostDomain)
        {
            // Hosts that already have a hosted device, compared with ==, are skipped, so a request
            // for a host that is already hosted builds nothing.
            if (DevicesHost.Instance.HostedDevices.FirstOrDefault(device => device.NetHost == hostDomain) != null)
            {
                return;
            }
            Tracer.TraceEvent(TraceEventType.Verbose, 0,
                "Building IO device driver for host {0}.",
                hostDomain);

            DeviceDriverBase result =
                settingsBuilder.BuildDeviceDriverFromSettings(
                    hostDomain.GetSettings());
            // A null result is only traced as an error. Nothing is retried, and nothing reaches
            // the original caller, who has already received true.
            if (result == null)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0,
                    "Failed to build an IO device driver for host {0}.",
                    hostDomain);
            }
        }

        #region IsReadyChanged

        public event EventHandler IsReadyChanged;

        private void OnIsReadyChanged()
        {
            // Copying the delegate into a local avoids a race in which the last handler
            // unsubscribes between the null check and the call.
            var handler = IsReadyChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
