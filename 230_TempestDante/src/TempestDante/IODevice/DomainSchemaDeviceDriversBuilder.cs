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

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// <see cref="IBuildsDeviceDriversFromDomainSchema"/> implementation that integrates devices based on 
    /// settings obtained from the DBS.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IBuildsDeviceDriversFromDomainSchema))]
    [Export(typeof(MenuFactoryMethodTree))]
    internal sealed class DomainSchemaDeviceDriversBuilder : IBuildsDeviceDriversFromDomainSchema, MenuFactoryMethodTree
    {
        /// <summary>Used to trace diagnostic information.</summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource(
            "TempestDante.IODevice.Construction.DomainSchemaDeviceDriversBuilder",
            SourceLevels.Information
        );

        /// <inheritdoc />
        public bool IsReady {
            get => isReady;
            private set {
                // Raises IsReadyChanged only on real transitions, not on repeated sets to the same
                // value.
                if (isReady == value) return;
                isReady = value;
                OnIsReadyChanged();
            }
        }

        [ImportingConstructor]
        private DomainSchemaDeviceDriversBuilder(IBuildsDeviceDriversFromSettings settingsBuilder)
        {
            this.settingsBuilder = settingsBuilder;
        }

        void MenuFactoryMethodTree.CopyConnection(Client client)
        {
            // Ready only while a non-null client has been supplied; a null client turns readiness
            // off.
            IsReady = client != null;
        }

        /// <summary>
        /// Attempts to integrate a device based on settings for a network host imported from the DBS.
        /// </summary>
        /// <param name="hostDomain">The imported network host's settings.</param>
        /// <returns>
        /// <em>true</em> if a device integration task is enqueued, otherwise <em>false</em>.
        /// </returns>
        public bool BuildDeviceDriverFromDomainSchema(Host hostDomain)
        {
            // Nothing is queued until a client connection has been supplied.
            if (!IsReady) return false;
            // Avoid redundant work: existing device drivers are never re-integrated on update by
            // automatic bootstrapping
            DeviceIntegrationQueue.Instance.EnqueueAction(() => {
                     // The duplicate check runs on the queue thread, so it sees drivers built by
                     // earlier queued tasks.
                     if (DevicesHost.Instance.HostedDevices.FirstOrDefault(d => d.NetHost == hostDomain) != null) return;
                     trace.TraceEvent(TraceEventType.Verbose, 0, "Building IO device driver for host {0}.", hostDomain);
                     // A null result is only traced as an error; the caller has already been told
                     // true.
                     if (settingsBuilder.BuildDeviceDriverFromSettings(hostDomain.GetSettings()) == null) {
                         trace.TraceEvent(TraceEventType.Error, 0, "Failed to build an IO device driver for host {0}.", hostDomain);
                     }
                 }
            );
            // True means only that the task was queued, not that a driver was built.
            return true;
        }

        public event EventHandler IsReadyChanged;
        private void OnIsReadyChanged() => IsReadyChanged?.Invoke(this, EventArgs.Empty);

        private bool isReady;
        private readonly IBuildsDeviceDriversFromSettings settingsBuilder;
    }
}
