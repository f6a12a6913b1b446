/*
 * An abstract base for a MADI port driver that keeps the port's display name, signal lock, sample
 * rate and redundancy settings, and reports changes through events and virtual hooks. The name is
 * rebuilt by RefreshName from either the host-based name or the range-based name, and every setter
 * that affects one of those inputs calls it. Redundancy changes take the current value under
 * syncRoot, change the relevant members, store the result, and sometimes push the hardware enable
 * flag through a stored delegate while still holding the lock. The change is then passed to
 * ProcessChangedRedundancy outside the lock. A port can be integrated into an environment only
 * once, and derived classes supply the redundancy rank and registration logic.
 */
using System;
using System.Globalization;
using System.Text;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;
using SetHardwareRedundancyStatus = PRIRORA.IODevice.SetHardwareRedundancyStatus;

namespace PRIRORA.BulkIO
{
    public abstract class MadiPortDriver : HardwareObject,
                                           IHasConfigurableHardwareRedundancy,
                                           IHasRedundancy,
                                           IDiagnosticComponent,
                                           ICanRequestSetRedundancyEnabledState,
                                           IHasSignalLock,
                                           IHasSampleRate,
                                           IRedundantDspCoreComponent
    {
        /// <summary>
        /// Starting value of LabelWithinHost.
        /// </summary>
        private const string defaultLabelWithinHost = "Card";
        /// <summary>
        /// Guards the association flags, the writes of lock status, sample rate and active state,
        /// and the redundancy value; events and the name-changed hook are raised after the lock is
        /// released.
        /// </summary>
        private readonly object syncRoot = new object();


        /// <summary>
        /// Delegate supplied through StoreRedundancyEnabledStateSetter; while it is null,
        /// ApplyHardwareRedundancy pushes nothing to hardware.
        /// </summary>
        private SetHardwareRedundancyStatus setHardwareRedundancyStatus;
        private string name = string.Empty;
        private MadiPortRangeDriver host;
        private bool associateWithHost = true;
        private bool isActive;
        private PortLock lockStatus;
        private SampleRate sampleRate;
        private IHasSampleRate peripheralSampleRateProvider;
        private bool associateWithGroup;
        private Redundancy redundancy;
        /// <summary>
        /// Placeholder until FinishInit replaces it with the one-based range index.
        /// </summary>
        private string nameWithinRange = "Not set";
        private string labelWithinHost = defaultLabelWithinHost;

        /// <summary>
        /// The port starts as its own peripheral sample rate provider, so the provider is never
        /// null unless replaced.
        /// </summary>
        protected MadiPortDriver(int globalIndex, int lockStatusIndex, int redundancyStatusIndex)
        {
            GlobalIndex = globalIndex;
            LockStatusIndex = lockStatusIndex;
            RedundancyStatusIndex = redundancyStatusIndex;
            PeripheralSampleRateProvider = this;
        }


        /// <summary>
        /// Without a host this yields the default AssignerRegularity value.
        /// </summary>
        public AssignerRegularity Regularity => Host?.Regularity ?? default(AssignerRegularity);

        public int GlobalIndex { get; private set; }
        public int LockStatusIndex { get; private set; }
        public int RedundancyStatusIndex { get; private set; }

        /// <summary>
        /// Zero-based; FinishInit turns it into the one-based NameWithinRange.
        /// </summary>
        public int IndexInRange { get; set; }

        /// <summary>
        /// The setter asserts a non-empty value, ignores an unchanged value and otherwise rebuilds
        /// Name.
        /// </summary>
        public string NameWithinRange
        {
            get
            {
                return nameWithinRange;
            }
            set
            {
                PriroraAssert.Assert(!string.IsNullOrEmpty(value));
                if (nameWithinRange == value)
                {
                    return;
                }

                nameWithinRange = value;
                RefreshName();
            }
        }

        public string LabelWithinHost
        {
            get
            {
                return labelWithinHost;
            }
            set
            {
                if (labelWithinHost.Equals(value))
                {
                    return;
                }
                labelWithinHost = value;
                RefreshName();
            }
        }
        public int IndexOnHost { get; set; }

        /// <summary>
        /// Changing the host rebuilds Name, because NameWithinHost embeds Host.Name; RefreshName is
        /// protected internal so code elsewhere in the assembly can rebuild it when the host's own
        /// name changes.
        /// </summary>
        public MadiPortRangeDriver Host
        {
            get
            {
                return host;
            }
            internal set
            {
                if (value == host)
                {
                    return;
                }

                host = value;
                RefreshName();
            }
        }

        /// <summary>
        /// A host named "A" with IndexOnHost 2 gives "A Port 3"; with no host the result is just
        /// "Port 3".
        /// </summary>
        public virtual string NameWithinHost
        {
            get
            {
                StringBuilder stringBuilder = new StringBuilder();
                if (Host != null)
                {
                    _ = stringBuilder.Append(Host.Name).Append(" ");
                }

                _ = stringBuilder.Append("Port ").Append(IndexOnHost + 1);
                return stringBuilder.ToString();
            }
        }

        /// <summary>
        /// Selects whether RefreshName uses NameWithinHost (true, the default) or NameWithinRange;
        /// the name is rebuilt after the lock is released.
        /// </summary>
        public bool AssociateWithHost
        {
            get
            {
                lock (syncRoot)
                {
                    return associateWithHost;
                }
            }
            set
            {
                lock (syncRoot)
                {
                    if (associateWithHost == value)
                    {
                        return;
                    }

                    associateWithHost = value;
                }

                RefreshName();
            }
        }

        public bool AssociateWithGroup
        {
            get
            {
                lock (syncRoot)
                {
                    return associateWithGroup;
                }
            }
            set
            {
                lock (syncRoot)
                {
                    if (associateWithGroup == value)
                    {
                        return;
                    }

                    associateWithGroup = value;
                }

                RefreshName();
            }
        }

        /// <summary>
        /// Only RefreshName assigns this, and the setter asserts a non-empty value; since it starts
        /// empty, the first RefreshName always reports a change.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            private set
            {
                PriroraAssert.Assert(!string.IsNullOrEmpty(value));
                if (name.Equals(value))
                {
                    return;
                }

                name = value;
            }
        }

        public IEnvironment Environment { get; private set; }

        public bool IsIntegratedIntoEnvironment { get; private set; }

        /// <summary>
        /// A snapshot built under the lock from IndexOnHost and the current redundancy.
        /// </summary>
        public virtual PortConfiguration Configuration
        {
            get
            {
                lock (syncRoot)
                {
                    return new PortConfiguration(IndexOnHost)
                    {
                        Redundancy = Redundancy,
                    };
                }
            }
        }

        /// <summary>
        /// On a real change the setter raises LockStatusChanged outside the lock, tagged with this
        /// port's redundancy rank and GlobalIndex.
        /// </summary>
        public PortLock LockStatus
        {
            get
            {
                return lockStatus;
            }
            internal set
            {
                lock (syncRoot)
                {
                    if (lockStatus == value)
                    {
                        return;
                    }

                    lockStatus = value;
                }

                OnLockStatusChanged(new SignalLockEventArgs(DspCoreRedundancyRank, GlobalIndex, value));
            }
        }

        /// <summary>
        /// On a real change OnSampleRateChanged runs outside the lock, which also rebuilds the
        /// name.
        /// </summary>
        public SampleRate SampleRate
        {
            get
            {
                return sampleRate;
            }
            internal set
            {
                lock (syncRoot)
                {
                    if (sampleRate == value)
                    {
                        return;
                    }

                    sampleRate = value;
                }
                OnSampleRateChanged(new SampleRateEventArgs(value));
            }
        }

        /// <summary>
        /// Null is rejected by assertion.
        /// </summary>
        public IHasSampleRate PeripheralSampleRateProvider
        {
            get
            {
                return peripheralSampleRateProvider;
            }
            set
            {
                PriroraAssert.Assert(value != null);
                peripheralSampleRateProvider = value;
            }
        }

        public Redundancy Redundancy
        {
            get
            {
                lock (syncRoot)
                {
                    return redundancy;
                }
            }
        }

        /// <summary>
        /// HandleIsActiveChanged runs outside the lock, only when the value actually changes.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                lock (syncRoot)
                {
                    if (isActive == value)
                    {
                        return;
                    }

                    isActive = value;
                }

                HandleIsActiveChanged();
            }
        }

        /// <summary>
        /// Only the OddEvenAdjacent scheme passes its enabled flag through; Parallel and every
        /// other scheme report false, so the hardware setter receives false even when Parallel
        /// redundancy is enabled.
        /// </summary>
        private bool HardwareRedundancyEnabled
        {
            get
            {
                switch (Redundancy.Scheme)
                {
                    case RedundancyScheme.OddEvenAdjacent:
                        return Redundancy.IsEnabled;
                    case RedundancyScheme.Parallel:
                        return false;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// True for even host indices. For example, IndexOnHost 0 and 2 give true and 1 and 3 give
        /// false; a negative odd index such as -1 gives -1 % 2 = -1, which is also true.
        /// </summary>
        protected virtual bool ConfigurableHardwareRedundancyShouldBeApplied
        {
            get
            {
                return (IndexOnHost % 2) != 1;
            }
        }

        public abstract RedundancyRank DspCoreRedundancyRank { get; }

        /// <summary>
        /// Public entry point; implementations decide the rank and typically call the protected
        /// overload that takes a rank.
        /// </summary>
        public abstract void ConfigureRedundancy(RedundancyScheme redundancyScheme, bool isReadOnly = false, bool? enable = null);

        /// <summary>
        /// Derived classes call this after IndexInRange is set; for example, IndexInRange 0
        /// produces "1", which triggers RefreshName because it differs from "Not set".
        /// </summary>
        protected void FinishInit()
        {
            NameWithinRange = (IndexInRange + 1).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The old and new names are read and assigned inside one lock so concurrent refreshes see
        /// a consistent pair; HandleNameChanged runs outside the lock and only when the text
        /// differs.
        /// </summary>
        protected internal void RefreshName()
        {
            string oldName;
            string newName;
            lock (syncRoot)
            {
                oldName = Name;
                Name = AssociateWithHost ? NameWithinHost : NameWithinRange;
                newName = Name;
            }
            if (oldName != newName)
            {
                HandleNameChanged();
            }
        }

        protected virtual void HandleIsActiveChanged() { }
        protected virtual void HandleNameChanged() { }

        /// <summary>
        /// The early return needs enable to have a value, so a call with a null enable always
        /// stores, reapplies hardware and raises the change. None forces disabled; OddEvenAdjacent
        /// and Parallel keep the current enabled flag when enable is null; any other scheme throws
        /// before anything is stored.
        /// </summary>
        protected void ConfigureRedundancy(RedundancyScheme scheme, RedundancyRank rank, bool isReadOnly, bool? enable)
        {
            Redundancy oldRedundancy;
            Redundancy newRedundancy;
            lock (syncRoot)
            {
                if ((redundancy.Scheme == scheme) &&
                    (redundancy.Rank == rank) &&
                    (redundancy.IsReadOnly == isReadOnly) &&
                    enable.HasValue &&
                    (redundancy.IsEnabled == enable.Value))
                {
                    return;
                }
                oldRedundancy = redundancy;
                newRedundancy = redundancy;
                newRedundancy.Scheme = scheme;
                newRedundancy.Rank = rank;
                newRedundancy.IsReadOnly = isReadOnly;
                switch (scheme)
                {
                    case RedundancyScheme.None:
                        newRedundancy.IsEnabled = false;
                        break;

                    case RedundancyScheme.OddEvenAdjacent:
                    case RedundancyScheme.Parallel:
                        if (enable.HasValue)
                        {
                            newRedundancy.IsEnabled = enable.Value;
                        }

                        break;
                    default:
                        throw new NotSupportedException("Redundancy scheme is not supported");
                }

                redundancy = newRedundancy;
                // Runs while syncRoot is held, so the hardware delegate executes under the lock.
                ApplyHardwareRedundancy();
            }
            ProcessChangedRedundancy(newRedundancy, oldRedundancy);
        }

        /// <summary>
        /// Only the resources status changes here, so the hardware setter is not invoked.
        /// </summary>
        internal void UpdateResourcesStatus(RedundantResourcesStatus resourcesStatus)
        {
            Redundancy oldRedundancy;
            Redundancy newRedundancy;
            lock (syncRoot)
            {
                if (redundancy.ResourcesStatus == resourcesStatus)
                {
                    return;
                }

                oldRedundancy = redundancy;
                newRedundancy = redundancy;
                newRedundancy.ResourcesStatus = resourcesStatus;
                redundancy = newRedundancy;
            }

            ProcessChangedRedundancy(newRedundancy, oldRedundancy);
        }

        /// <summary>
        /// Each call replaces any previously stored setter.
        /// </summary>
        void IHasConfigurableHardwareRedundancy.StoreRedundancyEnabledStateSetter(SetHardwareRedundancyStatus setter)
        {
            setHardwareRedundancyStatus = setter;
        }

        /// <summary>
        /// Returns false when the redundancy is read-only. Returns true without raising an event
        /// when the flag already matches. Otherwise it stores the flag, pushes it to hardware and
        /// raises the change.
        /// </summary>
        public bool RequestSetRedundancyEnabled(bool redundancyEnabled)
        {
            Redundancy oldRedundancy;
            Redundancy newRedundancy;
            lock (syncRoot)
            {
                if (redundancy.IsReadOnly)
                {
                    return false;
                }

                if (redundancy.IsEnabled == redundancyEnabled)
                {
                    return true;
                }

                oldRedundancy = redundancy;
                newRedundancy = redundancy;
                newRedundancy.IsEnabled = redundancyEnabled;
                redundancy = newRedundancy;
                ApplyHardwareRedundancy();
            }
            ProcessChangedRedundancy(newRedundancy, oldRedundancy);
            return true;
        }

        /// <summary>
        /// Overrides receive both values to compare; the base only raises RedundancyChanged with
        /// the new value.
        /// </summary>
        protected virtual void ProcessChangedRedundancy(Redundancy newRedundancy, Redundancy oldRedundancy)
        {
            OnRedundancyChanged(new RedundancyEventArgs(newRedundancy));
        }

        /// <summary>
        /// Skipped for odd host indices, so of each even/odd pair only the even port drives the
        /// hardware flag.
        /// </summary>
        private void ApplyHardwareRedundancy()
        {
            if (!ConfigurableHardwareRedundancyShouldBeApplied)
            {
                return;
            }

            setHardwareRedundancyStatus?.Invoke(this, HardwareRedundancyEnabled);
        }

        /// <summary>
        /// Environment is set before registration so RegisterIntoCurrentEnvironment can use it. If
        /// registration throws, it is reset to null, which allows another attempt.
        /// IsIntegratedIntoEnvironment becomes true only after success, and a second call after
        /// success throws.
        /// </summary>
        public void IntegrateIntoEnvironment(IEnvironment environment, SubHost subHost)
        {
            PriroraAssert.Assert(environment != null);
            PriroraAssert.Assert(subHost != null);
            if (Environment != null)
            {
                throw new InvalidOperationException("Port has already been integrated into an environment");
            }

            Environment = environment;
            try
            {
                RegisterIntoCurrentEnvironment(subHost);
            }
            catch
            {
                Environment = null;
                throw;
            }

            IsIntegratedIntoEnvironment = true;
        }

        /// <summary>
        /// The base implementation only checks its argument; derived classes add the actual
        /// registration.
        /// </summary>
        protected virtual void RegisterIntoCurrentEnvironment(SubHost subHost)
        {
            PriroraAssert.Assert(subHost != null);
        }

        /// <summary>
        /// Like UpdateResourcesStatus, this changes one member and skips the hardware setter.
        /// </summary>
        public void UpdateRedundancyStatus(RedundancyStatus newRedundancyStatus)
        {
            Redundancy oldRedundancy;
            Redundancy newRedundancy;
            lock (syncRoot)
            {
                if (redundancy.RedundancyStatus == newRedundancyStatus)
                {
                    return;
                }

                oldRedundancy = redundancy;
                newRedundancy = redundancy;
                newRedundancy.RedundancyStatus = newRedundancyStatus;
                redundancy = newRedundancy;
            }
            ProcessChangedRedundancy(newRedundancy, oldRedundancy);
        }

        /// <summary>
        /// Without a host the result is one-based on GlobalIndex, for example GlobalIndex 4 gives
        /// "MADI port 5". With a host it uses the host's text and IndexOnHost, or the host's short
        /// classification and IndexInRange, following AssociateWithHost.
        /// </summary>
        public override string ToString()
        {
            if (Host == null)
            {
                return "MADI port " + (GlobalIndex + 1);
            }

            return AssociateWithHost ? Host + " port " + (IndexOnHost + 1) : Host.ShortClassification + " port " + (IndexInRange + 1);
        }

        /// <summary>
        /// GlobalIndex is shown unchanged here, for example Name "3" and GlobalIndex 7 give "3 (GID
        /// 7)".
        /// </summary>
        public string SystemName
        {
            get
            {
                return $"{Name} (GID {GlobalIndex})";
            }
        }

        public string UserFriendlyName
        {
            get
            {
                return ToString();
            }
        }

        /// <summary>
        /// Raised by the LockStatus setter after the lock is released.
        /// </summary>
        public event EventHandler<SignalLockEventArgs> LockStatusChanged;

        protected virtual void OnLockStatusChanged(SignalLockEventArgs args)
        {
            LockStatusChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Raised through ProcessChangedRedundancy, so overrides of that method that skip the base
        /// call suppress it.
        /// </summary>
        public event EventHandler<RedundancyEventArgs> RedundancyChanged;

        private void OnRedundancyChanged(RedundancyEventArgs args)
        {
            RedundancyChanged?.Invoke(this, args);
        }

        public event EventHandler<SampleRateEventArgs> SampleRateChanged;

        /// <summary>
        /// The name is rebuilt before subscribers are told; an override that skips the base call
        /// loses both steps.
        /// </summary>
        protected virtual void OnSampleRateChanged(SampleRateEventArgs args)
        {
            RefreshName();
            SampleRateChanged?.Invoke(this, args);
        }
    }
}
