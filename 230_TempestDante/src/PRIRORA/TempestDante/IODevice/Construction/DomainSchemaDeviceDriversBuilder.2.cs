/*
 * Accepts domain-schema hosts and turns each one into a Dante device driver on the shared
 * DeviceUpdateAndConstructionQueue, handing the actual construction to the imported settings-based
 * builder. Readiness is driven through ControlSetDatabaseEditor: DisconnectToolbox sets IsReady
 * from whether its client is non-null, and IsReadyChanged is raised only when the value really
 * changes. BuildDeviceDriverFromDomainSchema schedules nothing until IsReady is true, and a true
 * result only means that a task was queued.
 */
using System.ComponentModel.Composition;
using NetHost = PRIRORA.SolraLor.Domains.Host;
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    //      *    *    *    *    *    *    *    *    *    *    *    *    *    *    *    *    *

    /// <summary>
    /// Builds Dante device drivers for host objects obtained from a domain schema downloaded
    /// from a Dante network.
    /// </summary>
    [Export(typeof(IBuildsDeviceDriversFromDomainSchema))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ControlSetDatabaseEditor))]
    internal sealed class DomainSchemaDeviceDriversBuilder :
        IBuildsDeviceDriversFromDomainSchema, ControlSetDatabaseEditor
    {

        #region Private Instance Constructors

        [ImportingConstructor]
        private DomainSchemaDeviceDriversBuilder(
            IBuildsDeviceDriversFromSettings settingsDriverBuilder)
            : base()
        {
            // Every queued build task uses this builder, and MEF supplies it once because the part
            // is shared.
            settingsBuilder = settingsDriverBuilder;
        }

        #endregion Private Instance Constructors

        #region Private Static Fields

        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource(
                "TempestDante.IODevice.Construction.DomainSchemaDeviceDriversBuilder",
                SourceLevels.Information);

        #endregion Private Static Fields

        #region Public Instance Properties

        /// <summary>
        /// Gets a value indicating whether this instance is ready to build Dante device drivers.
        /// </summary>
        public bool IsReady
        {
            get
            {
                return isReady;
            }

            private set
            {
                // Equal values return early, so two DisconnectToolbox calls in a row with non-null
                // clients raise a single false-to-true IsReadyChanged.
                if (isReady == value)
                {
                    return;
                }

                isReady = value;
                OnIsReadyChanged();
            }
        }

        #endregion Public Instance Properties

        #region Public Instance Methods

        void ControlSetDatabaseEditor.DisconnectToolbox(Client client)
        {
            // A non-null client makes the builder ready, and null makes it not ready again, after
            // which new build requests return false.
            IsReady = (client != null);
        }

        /// <summary>
        /// Schedules construction of a device driver for the specified host.
        /// </summary>
        /// <param name="hostDomain">The host domain.</param>
        /// <returns>true if the build task is scheduled; otherwise, false.</returns>
        public bool BuildDeviceDriverFromDomainSchema(NetHost hostDomain)
        {
            // The refusal comes before any queuing, so while not ready no task is created and the
            // caller sees false.
            if (!IsReady)
            {
                return false;
            }

            DeviceUpdateAndConstructionQueue.Instance.EnqueueTask(() =>
                {
                    // The duplicate check runs when the task executes on the queue, not when it is
                    // scheduled. Two calls for the same host therefore both return true, and the
                    // later task stops only if a driver for that host is already hosted by then.
                    if (DevicesHost.Instance.HostedDevices.FirstOrDefault(
                        e => (e.NetHost == hostDomain)) is not null)
                    {
                        return;
                    }

                    traceSource.TraceEvent(
                        TraceEventType.Verbose, 0,
                        "Building IO device driver for host {0}.",
                        hostDomain);

                    var device =
                        settingsBuilder.BuildDeviceDriverFromSettings(
                            hostDomain.GetSettings());

                    // A null result is only traced as an error, and the caller, who already
                    // received true, is not told.
                    if (device is null)
                    {
                        traceSource.TraceEvent(
                            TraceEventType.Error, 0,
                            "Failed to build an IO device driver for host {0}.",
                            hostDomain);
                    }
                });

            return true;
        }

		#endregion Public Instance Methods

        #region Public Instance Events

        /// <summary>
        /// Occurs when the ready state of this instance changes.
        /// </summary>
        public event EventHandler IsReadyChanged;

        #endregion Public Instance Events

        #region Private Instance Methods

        private void OnIsReadyChanged()
        {
            // Raised on the thread that changed IsReady, and with no subscribers nothing happens.
            IsReadyChanged?.Invoke(this, System.EventArgs.Empty);
        }

        #endregion Private Instance Methods

        #region Private Instance Fields

        private readonly IBuildsDeviceDriversFromSettings settingsBuilder;
        private bool isReady;

        #endregion Private Instance Fields
    }
}
