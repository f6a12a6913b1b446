using System;
using System.Diagnostics;
using System.Text;
using Options;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;

namespace PRIRORA.Blacklight
{
    /// <summary>
    /// Base for every port driver. It holds the lock state, the redundancy record and the identity
    /// of the processing core this port belongs to.
    /// </summary>
    public abstract class BlacklightPortDriver : Card, IRedundantDspCoreComponent, IHasSignalLock, IDiagnosticComponent, IHasRedundancy
    {
        /// <summary>
        /// Guards read-modify-write of the Redundancy value so concurrent status and configuration
        /// updates do not overwrite each other.
        /// </summary>
        readonly object syncRoot = new object();

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("Blacklight.BlacklightPortDriver");
        private static readonly SeverityTraceSource infoTrace = new SeverityTraceSource("Blacklight.BlacklightPortDriver(Info)", SourceLevels.Information);

        /// <summary>
        /// Gets the trace source for trace events from subclasses.
        /// </summary>
        /// <value>
        /// The info trace.
        /// </value>
        protected static SeverityTraceSource InfoTrace { get { return infoTrace; } }

        #region Public variables
        private PortLock lockStatus;
        private IHasSampleRate peripheralSampleRateProvider;

        /// <summary>
        /// Provider of the peripheral sample rate (sometime known as the input sample rate).
        /// </summary>
        public IHasSampleRate PeripheralSampleRateProvider
        {
            get
            {
                return peripheralSampleRateProvider;
            }
            set
            {
                peripheralSampleRateProvider = value;
            }
        }

        #endregion

        /// <summary>
        /// indexInRange and the core rank are fixed at construction and never change afterwards.
        /// </summary>
        protected BlacklightPortDriver(int indexInRange, RedundancyRank dspCoreRedundancyRank)
        {
            this.indexInRange = indexInRange;
            this.dspCoreRedundancyRank = dspCoreRedundancyRank;
        }

        /// <summary>
        /// Configures the redundancy of the port driver.
        /// </summary>
        /// <param name="redundancyEnabled">if set to <c>true</c> [redundancy enabled].</param>
        /// <param name="redundancyScheme">The redundancy scheme.</param>
        public abstract void ConfigureRedundancy(bool redundancyEnabled, RedundancyScheme redundancyScheme);

        #region IPeripheralDevice Members

        private readonly int indexInRange;
        /// <summary>
        /// Index indicating the port index. Port 0 has Index 1
        /// </summary>
        public int IndexInRange
        {
            get { return indexInRange; }
        }

        /// <summary>
        /// Get's the trace source.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }
        #endregion


        #region IRedundantDspCoreComponent Members

        private readonly RedundancyRank dspCoreRedundancyRank;
        /// <summary>
        /// Returns the redundancy rank of the Dsp Core the port driver is associated with.
        /// </summary>
        public RedundancyRank DspCoreRedundancyRank
        {
            get { return dspCoreRedundancyRank; }
        }

        #endregion

        private BlacklightPortErrorStateMonitor errorStateMonitor;
        public BlacklightPortErrorStateMonitor ErrorStateMonitor
        {
            get { return errorStateMonitor; }
            protected set
            {
                errorStateMonitor = value;
            }
        }

        /// <summary>
        /// Returns the signal lock state of the connection.
        /// </summary>
        public PortLock LockStatus
        {
            get { return lockStatus; }
            // Every assignment raises the change notification, even when the value is the same as
            // before.
            internal set
            {
                lockStatus = value;
                HandleLockStatusChanged();
            }
        }

        /// <summary>
        /// Called when [lock status changed].
        /// </summary>
        protected virtual void HandleLockStatusChanged()
        {
            InfoTrace.TraceEvent(TraceEventType.Information, 0, "Signal lock state of {0} changed to {1}.", SystemName, LockStatus);
            OnLockStatusChanged(new SignalLockEventArgs(DspCoreRedundancyRank, GlobalIndex, LockStatus));
        }


        /// <summary>
        /// Event handlers can be registered to receive LockStatusChanged events.
        /// </summary>
        public event EventHandler<SignalLockEventArgs> LockStatusChanged;

        /// <summary>
        /// Raises the <see cref="E:LockStatusChanged"/> event.
        /// </summary>
        /// <param name="args">The <see cref="SignalLockEventArgs"/> instance containing the event data.</param>
        protected virtual void OnLockStatusChanged(SignalLockEventArgs args)
        {
            LockStatusChanged?.Invoke(this, args);
        }

        #region IRedundant Members
        public Redundancy Redundancy
        {
            get;
            private set;
        }

        /// <summary>
        /// Redundancy is copied, changed and written back as a whole inside the lock. The event is
        /// raised outside the lock so handlers cannot deadlock against syncRoot.
        /// </summary>
        void IHasRedundancy.UpdateRedundancyStatus(RedundancyStatus redundancyStatus)
        {
            Redundancy redundancy;
            lock (syncRoot)
            {
                // Ignore update if the status hasn't changed.
                if (Redundancy.RedundancyStatus == redundancyStatus)
                {
                    return;
                }

                redundancy = Redundancy;
                redundancy.RedundancyStatus = redundancyStatus;
                Redundancy = redundancy;
            }
            OnRedundancyUpdated(redundancy);
        }

        /// <summary>
        /// The trace reads the Redundancy property, not the argument, so a later concurrent update
        /// may be logged here. The event always carries the snapshot taken under the lock.
        /// </summary>
        private void OnRedundancyUpdated(Redundancy redundancy)
        {
            InfoTrace.TraceEvent(TraceEventType.Information, 0, "Redundancy configuration of {0} changed to {1}.", SystemName, Redundancy);
            OnRedundancyChanged(new RedundancyEventArgs(redundancy));
        }

        /// <summary>
        /// Event handlers can be registered to receive RedundancyChanged events.
        /// </summary>
        public event EventHandler<RedundancyEventArgs> RedundancyChanged;

        /// <summary>
        /// Called when [redundancy changed].
        /// </summary>
        /// <param name="args">The <see cref="RedundancyEventArgs" /> instance containing the event data.</param>
        private void OnRedundancyChanged(RedundancyEventArgs args)
        {
            RedundancyChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Configures the redundancy.
        /// </summary>
        /// <param name="redundancyScheme">The redundancy scheme.</param>
        /// <param name="portRedundancyRank">The port redundancy rank.</param>
        /// <param name="redundancyEnabled">Blacklight port driver is redundant.</param>
        /// <remarks>Base version of this method should be called first in derived class implementation.</remarks>
        protected void ConfigureRedundancy(RedundancyScheme redundancyScheme, RedundancyRank portRedundancyRank, bool redundancyEnabled)
        {
            Redundancy redundancy;

            lock (syncRoot)
            {
                // Ignore update if the status hasn't changed.
                if (Redundancy.Scheme == redundancyScheme)
                {
                    if (Redundancy.Rank == portRedundancyRank && Redundancy.IsEnabled == redundancyEnabled)
                    {
                        return;
                    }
                }

                // Copy-modify-store keeps the current RedundancyStatus while the configuration
                // fields are replaced.
                redundancy = Redundancy;
                redundancy.IsEnabled = redundancyEnabled;
                redundancy.Scheme = redundancyScheme;
                redundancy.Rank = portRedundancyRank;
                Redundancy = redundancy;
            }
            OnRedundancyUpdated(redundancy);
        }
        #endregion


        #region Diagnostics
        /// <summary>
        /// Generates the string representation of this instance.
        /// </summary>
        /// <returns>String representation of this instance.</returns>
        public override string ToString()
        {
            // The lock state is always appended. The redundancy part is appended only when
            // redundant ports are supported.
            StringBuilder builder = new StringBuilder(base.ToString()).Append(" ").Append("[").Append(LockStatus).Append("]");

            if (Options.Options.SupportsRedundantBlacklight)
            {
                builder.Append("[").Append(Redundancy).Append("]");
            }

            return builder.ToString();
        }

        #endregion

        #region Properties
        /// <summary>
        /// Name of the card instance in the system: Name GID x (only required for redundant DSP)
        /// </summary>
        public string SystemName
        {
            get
            {
                StringBuilder builder = new StringBuilder(Name).Append(" (GID ").Append(GlobalIndex);
                if (Options.Options.SupportsRedundantDsp)
                {
                    builder.Append(", ").Append(this.DspCoreDescription);
                }

                builder.Append(")");

                return builder.ToString();
            }
        }

        /// <summary>
        /// Name of the card instance in the system: Name (Main) or Name (Backup) (only required for redundant DSP)
        /// </summary>
        public string UserFriendlyName
        {
            get
            {
                if (!Options.Options.SupportsRedundantDsp)
                {
                    return Name;
                }

                return Name + " (" + this.DspCoreDescription + ")";
            }
        }

        private string DspCoreDescription
        {
            get
            {
                // Produces text such as "Main Processor Core" from the enum name of the rank.
                return DspCoreRedundancyRank + " Processor Core";
            }
        }

        #endregion

        /// <summary>
        /// Handles init control complete.
        /// </summary>
        public void HandleInitControlComplete()
        {
            OnInitControlComplete();
        }

        /// <summary>
        /// Handles finish init complete.
        /// </summary>
        public void HandleFinishInitComplete()
        {
            OnFinishInitComplete();
        }

        /// <summary>
        /// Called when [init control complete].
        /// </summary>
        /// <remarks>The base must be called first when this method is overriden to ensure that
        /// the IODevice.IHasModePorts.InitSequenceComplete event is raised last - a guarantee that slot management code relies on.</remarks>
        protected virtual void OnInitControlComplete()
        {
            // This is the only event raised here. OnFinishInitComplete raises nothing unless a
            // subclass adds it.
            InitControlComplete?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when [finish init complete].
        /// </summary>
        /// <remarks>The base must be called first when this method is overriden to ensure that
        /// the IODevice.IHasModePorts.InitSequenceComplete event is raised last - a guarantee that slot management code relies on.</remarks>
        protected virtual void OnFinishInitComplete()
        {
            // nothing to do here
        }

        /// <summary>
        /// Explicit implementation that exposes the GlobalIndex inherited from Card through
        /// IHasRedundancy.
        /// </summary>
        int IHasRedundancy.GlobalIndex
        {
            get { return GlobalIndex; }
        }

        public event EventHandler InitControlComplete;
    }
}
