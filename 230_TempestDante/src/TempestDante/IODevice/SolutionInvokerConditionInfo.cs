/*
 * Builds drivers for domain-schema hosts by handing each host's settings to the settings-based
 * builder on the shared work queue. It becomes ready when AddDeployment receives a non-null client
 * and unready on null, raising IsReadyChanged only when the value actually flips.
 * BuildDeviceDriverFromDomainSchema refuses while not ready and otherwise queues the build,
 * returning true once the work is queued rather than once the driver exists. The queued work skips
 * hosts that already have a device and traces failures, since no caller waits for the result.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Snapshotting;


namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     Offers methods that build <see cref="DanteDeviceDriver" />s for IO Net programmatically
    ///     generated hosts.
    /// </summary>
    [Export (typeof (ImageConditionInfo))]
    [PartCreationPolicy (CreationPolicy.Shared)]
    [Export (typeof (IBuildsDeviceDriversFromDomainSchema))]
    internal sealed class SolutionInvokerConditionInfo : ContextTypeConditionInfo,
                                                          IBuildsDeviceDriversFromDomainSchema,
                                                          ImageConditionInfo
    {
        private static readonly SeverityTraceSource Tracing =
            new SeverityTraceSource ("TempestDante.IODevice.Construction.DomainSchemaDeviceDriversBuilder",
                                     SourceLevels.Information);
        /// <summary>
        /// Receives whichever IBuildsDeviceDriversFromSettings export composition supplies, such as
        /// PartitionTableConditionInfo.
        /// </summary>
        private readonly IBuildsDeviceDriversFromSettings nextHandler;
        private readonly MemoryScopeConditionInfo updateQueue;
        private Boolean isReady;
        private EventHandler isReadyChanged = null;


        [ImportingConstructor]
        private SolutionInvokerConditionInfo (
            IBuildsDeviceDriversFromSettings settingsBuilder,
            MemoryScopeConditionInfo updateQueue)
        {
            this.nextHandler = settingsBuilder;
            this.updateQueue = updateQueue;
        }

        #region DomainSchemaBasedDeviceDriversBuilder Members

        public Boolean IsReady
        {
            get { return this.isReady; }
            private set
            {
                // The early return keeps repeated calls with the same state from raising the
                // event: two non-null clients in a row set true and raise once, then return here
                // on the second.
                if (this.isReady == value)
                    return;
                this.isReady = value;

                this.OnIsReadyChanged();
            }
        }

        #endregion

        #region IDomainSchemaBasedDeviceDriversBuilder implementation

        void ImageConditionInfo.AddDeployment (Client client)
        {
            // A null client marks the builder unready, so later build requests are refused until a
            // client arrives.
            this.IsReady = client != null;
        }

        #region IBuildsDeviceDriversFromDomainSchema implementation

        public Boolean BuildDeviceDriverFromDomainSchema (Host hostDomain)
        {
            // False means nothing was queued; callers can watch IsReadyChanged to learn when
            // requests will be accepted.
            if (!this.IsReady)
                return false;

            // The lambda captures hostDomain and runs later on the queue; readiness is not checked
            // again when it runs.
            this.updateQueue.ReplaceControl (() => this.BuildDeviceDriverForHost (hostDomain));
            return true;
        }

        #endregion

        public event EventHandler IsReadyChanged
        {
            add
            {
                EventHandler initial = this.isReadyChanged;
                EventHandler computed;
                // Lock-free add: combine onto a snapshot and publish with CompareExchange only if
                // the field still holds that snapshot; otherwise retry with the newer value, so
                // concurrent subscribers are not lost.
                do
                {
                    computed = initial;
                    var updated = (EventHandler)Delegate.Combine (computed, value);
                    initial = Interlocked.CompareExchange (ref this.isReadyChanged, updated, computed);
                } while (!ReferenceEquals (initial, computed));
            }
            remove
            {
                EventHandler initial = this.isReadyChanged;
                EventHandler computed;
                // Same retry loop for removal; removing a handler that is not subscribed leaves
                // the list unchanged, and removing the last one leaves null.
                do
                {
                    computed = initial;
                    var updated = (EventHandler)Delegate.Remove (computed, value);
                    initial = Interlocked.CompareExchange (ref this.isReadyChanged, updated, computed);
                } while (!ReferenceEquals (initial, computed));
            }
        }

        private void OnIsReadyChanged()
        {
            // Reads the field once so a concurrent unsubscribe cannot null it between the check
            // and the call; handlers run on the thread that changed IsReady.
            EventHandler  changed = this.isReadyChanged;
            if (changed != null)
                changed (this, EventArgs.Empty);
        }

        #endregion

        #region Implementation

        private void BuildDeviceDriverForHost (Host hostDomain)
        {
            Tracing.TraceEvent (TraceEventType.Information, 0, "Building IO device driver for host {0}.", hostDomain);

            // Matches hosted devices by reference identity with the Host, not by equality; when
            // one already exists, the build is skipped without a trace.
            if (this.DeployDrive.HostedDevices.FirstOrDefault (i => ReferenceEquals (i.NetHost, hostDomain)) != null)
                return;

            // A null result is only traced, because the request was queued and no caller is
            // waiting for the outcome.
            if (this.nextHandler.BuildDeviceDriverFromSettings (hostDomain.GetSettings()) == null)
                Tracing.TraceEvent (TraceEventType.Error, 0, "Failed to build an IO device driver for host {0}.", hostDomain);
        }

        #endregion
    }
}
