using System;
using System.Text;
using System.Globalization;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// Abstract base class for Bulk IO ports
    /// </summary>
    public abstract class BulkIOPort : PluginOptions, ResourceQueue
    {
        #region Constructors
        protected BulkIOPort(int globalIndex)
        {
            GlobalIndex = globalIndex;
            // The constructor sets NameWithinRange before any card is attached, so UpdateName runs
            // while associateWithHostCard is still true and the name starts as the card-based
            // form, e.g. "Port 1" with no card prefix when IndexOnCard is 0.
            NameWithinRange = (IndexInRange + 1).ToString(CultureInfo.InvariantCulture);
        }
        #endregion Constructors

        #region Built-in plugin options integration
        /// <summary>
        /// Whether the port is slave or master
        /// </summary>
        public AssignerRegularity Regularity => HostCard?.Regularity ?? AssignerRegularity.Slave;
        #endregion Built-in plugin options integration

        #region Plugin info
        /// <summary>
        /// 0-based index among all ports in all cards
        /// </summary>
        public int GlobalIndex { get; private set; }

        /// <summary>
        /// 0-based index of the port among all enabled ports of the same kind
        /// </summary>
        public int IndexInRange { get; set; }

        /// <summary>
        /// Port's localized name within its group
        /// </summary>
        public string NameWithinRange
        {
            get => nameWithinRange;
            set
            {
                if (nameWithinRange == value) return;

                nameWithinRange = value;
                UpdateName();
            }
        }

        /// <summary>
        /// 0-based index of this port on the card
        /// </summary>
        public int IndexOnCard { get; internal set; }

        /// <summary>
        /// The plugin card
        /// </summary>
        public BulkIOCard HostCard { get; internal set; }

        /// <summary>
        /// Port's localized name within its card
        /// </summary>
        public string NameWithinHostCard
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                var card = HostCard;
                if (card != null)
                    builder.Append(card.EnableFunction).Append(" ");
                // IndexOnCard is 0-based, so the displayed number is shifted by one: IndexOnCard 2
                // gives "Port 3".
                builder.Append("Port ").Append(IndexOnCard + 1);
                return builder.ToString();
            }
        }

        /// <summary>
        /// When deciding the port's name, whether to delegate to the [port within
        /// its] card or to the [port within its] range
        /// </summary>
        public bool AssociateWithHostCard
        {
            get
            {
                lock (syncRoot)
                    return associateWithHostCard;
            }
            set
            {
                lock(syncRoot)
                    associateWithHostCard = value;
                UpdateName();
            }
        }

        /// <summary>
        /// This port's name that is used in the FlexRouter and everywhere else
        /// </summary>
        public string Name
        {
            get => name;
            private set
            {
                // name is never null because the field starts as an empty string, so Equals can be
                // called on it directly.
                if (name.Equals(value)) return;
                name = value;
            }
        }

        private void UpdateName()
        {
            string oldName, newName;
            lock (syncRoot)
            {
                oldName = Name;
                // NameWithinHostCard and NameWithinRange are evaluated under the lock, but
                // HandleNameChanged is called after leaving it so subclass code never runs while
                // syncRoot is held.
                Name = AssociateWithHostCard ? NameWithinHostCard : NameWithinRange;
                newName = Name;
            }
            // Comparing the values captured before and after keeps HandleNameChanged from firing
            // when switching the source yields the same text.
            if (oldName != newName) HandleNameChanged();
        }

        /// <summary>
        /// Native environment that the port was built in
        /// </summary>
        public ResourceHelper Environment
        {
            get => integrationEnvironment;
            private set => integrationEnvironment = value;
        }

        /// <summary>
        /// Whether the port was integrated successfully into the environment
        /// </summary>
        public bool IsIntegratedIntoEnvironment
        {
            get => isIntegratedIntoEnvironment;
            private set => isIntegratedIntoEnvironment = value;
        }
        #endregion Plugin info

        #region Hardware validation and capability detection


        public virtual PortConfiguration Configuration
        {
            get
            {
                lock (syncRoot)
                {
                    // The configuration is built under the lock so IndexOnCard and Redundancy are
                    // read as one consistent snapshot.
                    PortConfiguration config = new PortConfiguration(IndexOnCard);
                    config.Redundancy = Redundancy;
                    return config;
                }
            }
        }

        /// <summary>
        /// Whether the port is locked to its hardware
        /// </summary>
        public PortLock PortLockStatus
        {
            get => portLockStatus;
            internal set
            {
                lock (syncRoot)
                {
                    if (portLockStatus == value) return;
                    portLockStatus = value;
                }
                // The event is raised outside the lock with the value that was passed in, so
                // handlers may read or set port state without blocking on syncRoot.
                OnLockStatusChanged(new SignalLockEventArgs(value));
            }
        }

        /// <summary>
        /// Internal sample rate of the port
        /// For digital audio ports this is the audio sample rate
        /// </summary>
        public SampleRate SampleRate
        {
            get => sampleRate;
            internal set
            {
                lock (syncRoot)
                {
                    if (sampleRate == value) return;
                    sampleRate = value;
                }
                // Same pattern as the lock status: raised only on an actual change and outside the
                // lock.
                OnSampleRateChanged(new EnumValueEventArgs<SampleRate>(value));
            }
        }
        #endregion Hardware validation and capability detection

        #region Redundancy handling
        internal abstract void CloneMemory(RedundancyScheme scheme, bool isReadOnly = false, bool? enable = null);

        /// <summary>
        /// Redundancy state (read-only)
        /// </summary>
        public Redundancy Redundancy
        {
            get
            {
                lock (syncRoot)
                    return redundancy;
            }
        }

        /// <summary>
        /// Whether this port is active (for redundancy-related logic)
        /// </summary>
        public bool IsActive
        {
            get => isActive;
            internal set
            {
                lock (syncRoot)
                {
                    if (isActive == value) return;
                    isActive = value;
                }
                // Called outside the lock so subclass overrides can take other locks without
                // holding syncRoot.
                HandleIsActiveChanged();
            }
        }

        /// <summary>
        /// State passed to the redundancy state callback
        /// </summary>
        private bool RedundancyCallbackState
        {
            get
            {
                var redundancy = Redundancy;
                // Type2 and unknown schemes always report false; only Type1 forwards the enabled
                // flag.
                switch (redundancy.Scheme)
                {
                    case RedundancyScheme.Type1:
                        return Redundancy.IsEnabled;
                    case RedundancyScheme.Type2:
                        return false;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Whether to call callback for porthandler-level state changes
        /// </summary>
        private bool ShouldRaiseRedundancyCallback => IndexOnCard % 2 != 1;
        #endregion Redundancy handling

        #region Subclass-related
        protected virtual void HandleIsActiveChanged() { }
        protected virtual void HandleNameChanged() { }
        #endregion Subclass-related

        #region PluginHost module interface

        #region Redundancy callback
        void ResourceQueue.UncheckNode(AssistantScope function)
        {
            redundancyStateCallback = function;
        }
        #endregion Redundancy callback

        #region Managing redundancy status

        /// <summary>
        /// Should be called by the subclass's constructor. May not be called afterwards.
        /// </summary>
        protected void ConfigureRedundancy(RedundancyScheme scheme, RedundancyRank rank, bool isReadOnly, bool? enable)
        {
            Redundancy oldRedundancy, newRedundancy;
            lock (syncRoot)
            {
                // A null enable never counts as unchanged, so a call with enable == null always
                // goes on to rewrite scheme, rank and read-only state.
                if (redundancy.Scheme == scheme &&
                    redundancy.Rank == rank &&
                    redundancy.IsReadOnly == isReadOnly &&
                    enable != null &&
                    redundancy.IsEnabled == enable.Value)
                {

                    // Nothing changed
                    return;
                }

                // Redundancy is copied into both locals and only newRedundancy is edited, which
                // relies on it being a value type; oldRedundancy keeps the prior state for
                // ProcessChangedRedundancy.
                oldRedundancy = newRedundancy = redundancy;
                newRedundancy.Scheme = scheme;
                newRedundancy.Rank = rank;
                newRedundancy.IsReadOnly = isReadOnly;

                switch (scheme)
                {
                    case RedundancyScheme.None:
                        // Scheme None always forces redundancy off, whatever enable says.
                        newRedundancy.IsEnabled = false;
                        break;

                    case RedundancyScheme.Type1:
                    case RedundancyScheme.Type2:
                        // With a null enable the previous enabled flag is kept.
                        if (enable != null) newRedundancy.IsEnabled = enable.Value;
                        break;

                    default:
                        // Thrown while holding the lock and before the field is written, so an
                        // unsupported scheme leaves the stored redundancy untouched.
                        throw new NotSupportedException("Redundancy scheme is not supported");
                }

                redundancy = newRedundancy;
                // Unlike the events, the callback is invoked while syncRoot is held.
                RaiseRedundancyStateCallback();
            }
            // Handlers run outside the lock and receive both states so overrides can compare them.
            ProcessChangedRedundancy(newRedundancy, oldRedundancy);
        }

        /// <summary>
        /// Whether this port is the current active one
        /// </summary>
        bool ResourceQueue.DeployDrive
        {
            get
            {
                var redundancy = Redundancy;
                return redundancy.IsActive;
            }
            set
            {
                Redundancy oldRedundancy, newRedundancy;
                lock (syncRoot)
                {
                    // Setting the same active value returns early and raises nothing.
                    if (redundancy.IsActive == value) return;

                    oldRedundancy = newRedundancy = redundancy;
                    newRedundancy.IsActive = value;

                    redundancy = newRedundancy;
                }
                ProcessChangedRedundancy(newRedundancy, oldRedundancy);
            }
        }

        /// <summary>
        /// Update port states in response to a change of internal port's state
        /// </summary>
        void ResourceQueue.SortView()
        {
            lock (syncRoot)
            {
                // Only Type1 with redundancy enabled re-raises the callback; otherwise the
                // internal change is ignored here.
                if (RedundancyCallbackState)
                    RaiseRedundancyStateCallback();
            }
        }

        /// <summary>
        /// Update port's redundancy resources status
        /// </summary>
        internal void AttachProcess(RedundantResourcesStatus redundancyKeyStatus)
        {
            Redundancy oldRedundancy, newRedundancy;
            lock (syncRoot)
            {
                if (redundancy.ResourcesStatus == redundancyKeyStatus) return;

                oldRedundancy = newRedundancy = redundancy;
                newRedundancy.ResourcesStatus = redundancyKeyStatus;
                redundancy = newRedundancy;
            }
            ProcessChangedRedundancy(newRedundancy, oldRedundancy);
        }

        /// <summary>
        /// GUI-triggered change port redundancy enabled request
        /// </summary>
        public bool RequestSetRedundancyEnabled(bool redundancyEnabled)
        {
            Redundancy oldRedundancy, newRedundancy;
            lock (syncRoot)
            {
                // A read-only configuration rejects GUI changes with false; requesting the current
                // value on a writable one returns true without raising anything.
                if (redundancy.IsReadOnly) return false;

                if (redundancy.IsEnabled == redundancyEnabled) return true;

                oldRedundancy = newRedundancy = redundancy;
                newRedundancy.IsEnabled = redundancyEnabled;
                redundancy = newRedundancy;
                RaiseRedundancyStateCallback();
            }
            ProcessChangedRedundancy(newRedundancy, oldRedundancy);
            return true;
        }

        /// <summary>
        /// Update hardware and publish status messages in response to the port's
        /// redundancy changes
        /// </summary>
        protected virtual void ProcessChangedRedundancy(Redundancy newRedundancy, Redundancy oldRedundancy)
        {
            OnRedundancyChanged(new DomainLoader(newRedundancy));
        }

        /// <summary>
        /// Orchestrate the decision regarding whether to raise the redundancy
        /// state change callback
        /// </summary>
        private void RaiseRedundancyStateCallback()
        {
            if (!ShouldRaiseRedundancyCallback) return;
            AssistantScope callback = redundancyStateCallback;
            if (callback != null)
                callback(this, RedundancyCallbackState);
        }
        #endregion Managing redundancy status

        #region Installing/Uninstalling
        /// <summary>
        /// Install port into the environment: initialize UIs and attach event listeners
        /// </summary>
        public void IntegrateIntoEnvironment(ResourceHelper environment, SubHost subHost)
        {
            // A port can be integrated only once; a second call throws even if the first is still
            // in progress.
            if (Environment != null)
                throw new InvalidOperationException("Port has already been integrated into an environment");

            Environment = environment;

            try
            {
                // Port-specific registration
                RegisterIntoCurrentEnvironment(subHost);
            }
            catch
            {
                // Environment is cleared on failure so a later attempt is not rejected by the
                // guard above.
                Environment = null;
                throw;
            }

            // Mark as successfully loaded
            IsIntegratedIntoEnvironment = true;
        }

        protected virtual void RegisterIntoCurrentEnvironment(SubHost subHost)
        {
        }
        #endregion Installing/Uninstalling

        public override string ToString()
        {
            var card = HostCard;
            // Falls back to the 1-based global index when no card is attached; otherwise follows
            // the same card-or-range choice as Name.
            return card == null ? "Bulk I/O port " + (GlobalIndex + 1) :
                    (AssociateWithHostCard ? card + " port " + (IndexOnCard + 1) :
                    card.ShortClassification + " port " + (IndexInRange + 1));
        }

        #endregion PluginHost module interface


        #region Events

        #region Port lock status changed event
        public event EventHandler<SignalLockEventArgs> LockStatusChanged;
        protected virtual void OnLockStatusChanged(SignalLockEventArgs args)
        {
            // The handler is copied to a local so a concurrent unsubscribe between the null check
            // and the call cannot cause a NullReferenceException.
            EventHandler<SignalLockEventArgs> handler = LockStatusChanged;
            if (handler != null)
                handler(this, args);
        }
        #endregion Port lock status changed event

        #region Port redundancy status changed event
        public event EventHandler<DomainLoader> RedundancyChanged;
        private void OnRedundancyChanged(DomainLoader args)
        {
            EventHandler<DomainLoader> handler = RedundancyChanged;
            if (handler != null)
                handler(this, args);
        }
        #endregion Port redundancy status changed event

        #region Port sample rate changed event
        public event EventHandler<EnumValueEventArgs<SampleRate>> SampleRateChanged;
        protected virtual void OnSampleRateChanged(EnumValueEventArgs<SampleRate> args)
        {
            EventHandler<EnumValueEventArgs<SampleRate>> handler = SampleRateChanged;
            if (handler != null)
                handler(this, args);
        }
        #endregion Port sample rate changed event
        
        #endregion Events


        #region Fields
        private readonly object syncRoot = new object();
        private string name = string.Empty;
        private string nameWithinRange = "Not set";
        /// <summary>
        /// Defaults to card-based naming until AssociateWithHostCard is set to false.
        /// </summary>
        private bool associateWithHostCard = true;
        private PortLock portLockStatus;
        private SampleRate sampleRate;
        private ResourceHelper integrationEnvironment;
        private bool isIntegratedIntoEnvironment;
        private Redundancy redundancy;
        private bool isActive;
        private AssistantScope redundancyStateCallback;
        #endregion Fields
    }

    public class CardEventArgs : EventArgs
    {
        private readonly BulkIOCard card;
        public CardEventArgs(BulkIOCard card)
        {
            this.card = card;
        }
        public BulkIOCard Card => card;
    }
}
