/*
 * Shared MEF export that owns the internal I/O. The constructor gets one router card host per
 * internal MADI connector, builds analogue and RENSAVIA I/O into two collections, binds the I/O
 * cards and adds an INTernal command menu. The connected state of each card's inputs and outputs
 * follows whether the card is fitted or interop mode is on. It is recomputed when a card's
 * IsActive changes, when interop mode changes and when SetConnectionStatus changes fitting.
 * Snapshot and data-changed calls go to the hosts, with one InternalIOSettings per host in host
 * order.
 */
namespace PRIRORA.LocalIO
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using BulkIO.GenericControl;
    using PRIRORA.CmdInterp;
    using ConsoleIO;
    using ConsoleIO.Diagnostics;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Diagnostics;
    using IOCard;
    using PRIRORA.IODevice.Memory;
    using SolraLor;
    using SolraLor.Domains;
    using NetworkTypes.IODevice;
    using RouterCard;
    using Severity;
    using UtilsLib;

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class InternalIODriver : IHasDeviceIO, ISnapshotable<InternalIOSettings[]>, ISetsConnectionStatus<int>
    {
        private readonly IProvidesInteropMode m_interopModeProvider;
        private readonly IoCommandLevel        m_propertyStore;
        private readonly RouterCardHost[]      m_routerCardHosts;
        private readonly MonoCardIOCollection            m_internalDeviceInputOutputs;
        private readonly RensaviaCardIOCollection           m_internalDeviceInputOutputsIndependentOfCards;

        /// <summary>
        /// Static, so IoCardHardware and RouterCardHost can return this same source from their
        /// Trace properties.
        /// </summary>
        public static readonly SeverityTraceSource Trace = new SeverityTraceSource("LocalIO.InternalIODriver");
        /// <summary>
        /// Analogue I/O goes to the card-dependent collection and RENSAVIA I/O to the card-independent
        /// one; each collection gets one enumerator set shared across all hosts, so I/O is numbered
        /// in host order.
        /// </summary>
        void BuildIO()
        {
            using (
                IoEnumerators ienumerators =
                    new IoEnumerators(m_internalDeviceInputOutputs))
            {
                foreach (RouterCardHost routerCardHost in m_routerCardHosts)
                {
                    routerCardHost.BuildAnalogueIO(ienumerators);
                }
            }

            // The first enumerator set is disposed before this one is created, so the two
            // collections never share an enumerator.
            using(
                IoEnumerators routerCardHostInputOutputsWithoutCardsEnumerator =
                    new IoEnumerators(m_internalDeviceInputOutputsIndependentOfCards))
            {
                foreach(RouterCardHost routerCardHost in m_routerCardHosts)
                {
                    routerCardHost.BuildRensaviaIO(routerCardHostInputOutputsWithoutCardsEnumerator);
                }
            }
        }

        /// <summary>
        /// Hangs an INTernal submenu under the shared IoCommandLevel and lets the diagnostics
        /// Extensions add their commands for this driver to it.
        /// </summary>
        void RegisterCommands()
        {
            CmdLevel ioCmdLevel = m_propertyStore.CmdLevel;
            var internalSubMenu = new CmdLevel("INTernal", "Commands relating to internal I/O.");
            ioCmdLevel.AddCmd(internalSubMenu);
            IODevice.Diagnostics.Extensions.AddCommands(this, internalSubMenu);
        }

        [ImportingConstructor]
        InternalIODriver([Import] IEnvironment deviceEnvironment,
                         [Import] IProvidesInteropMode interopModeProvider)
        {
            DomainsManager domainsManager = CoreComponentsImporter.DomainsManager;
            m_interopModeProvider = interopModeProvider;
            m_propertyStore = Singleton<IoCommandLevel>.Instance;
            var madiSubsystem =
                new global::LocalIO.MadiSubsystem(deviceEnvironment);
            m_routerCardHosts = madiSubsystem.CreateRouterCardHosts();
            m_internalDeviceInputOutputs = new MonoCardIOCollection(SubHostLookup.Instance.GetSubHost(SubHostID.Analogue));
            m_internalDeviceInputOutputsIndependentOfCards = new RensaviaCardIOCollection(SubHostLookup.Instance.GetSubHost(SubHostID.Rensavia));
            // NetDomains are read here, before BuildIO adds any I/O to the collections.
            domainsManager.Register(DeviceIOCollections.SelectMany(o => o.NetDomains).ToArray());
            BuildIO();
            // Binding runs after BuildIO because each host subscribes to SettingsChanged on the
            // items its card's AllIO() yields at that moment, so I/O added later would not be
            // subscribed.
            foreach(RouterCardHost routerCardHost in m_routerCardHosts)
            {
                routerCardHost.BindIOCards();
            }
            foreach(var cardDriver in CardDrivers)
            {
                cardDriver.IsActiveChanged += OnCardIsActiveChanged;
            }
            interopModeProvider.InteropModeChanged += OnInteropModeChanged;
            // Handlers are attached before this first pass, so statuses stay current from
            // construction onwards.
            UpdateConnectionStatuses();
            RegisterCommands();
        }

        /// <summary>
        /// Evaluated lazily on each enumeration, so it reflects the hosts' HostedIOCards at the
        /// time of use.
        /// </summary>
        IEnumerable<CardDriver> CardDrivers
        {
            get { return m_routerCardHosts.SelectMany(o => o.RouterCard.HostedIOCards); }
        }

        void UpdateConnectionStatuses()
        {
            foreach(var cardDriver in CardDrivers)
            {
                UpdateConnectionStatus(cardDriver);
            }
        }

        void UpdateConnectionStatus(CardDriver ioCard)
        {
            PriroraAssert.Assert(ioCard != null, "ioCard != null");

            // Example: a card that is not fitted still counts as connected while interop mode is
            // on; only "not fitted and not in interop mode" gives false.
            bool cardPresentOrEmulated = ioCard.IsFitted || m_interopModeProvider.InInteropMode;

            // Inputs and outputs, each NetIO and every one of its net components all get the same
            // value.
            foreach(var deviceIO in Enumerables.Flatten(ioCard.DeviceInputs, ioCard.DeviceOutputs))
            {
                deviceIO.NetIO.IsConnected = cardPresentOrEmulated;
                foreach(var component in deviceIO.NetComponents)
                {
                    component.IsConnected = cardPresentOrEmulated;
                }
            }
        }

        void ISetsConnectionStatus<int>.SetConnectionStatus(int cardIndex, bool isConnected)
        {
            // cardIndex is a host position. With two hosts, 0 and 1 are accepted and 2 throws.
            if(cardIndex < 0 || cardIndex >= m_routerCardHosts.Length)
            {
                throw new ArgumentOutOfRangeException("id", cardIndex, "Provided index does not correspond to any internal I/O");
            }
            var workerPlatform = m_routerCardHosts[cardIndex].RouterCard;
            workerPlatform.IsFitted = isConnected;
            // The router card and all cards it hosts take the same fitted state, then statuses are
            // recomputed for the cards of every host, not just this one.
            workerPlatform.HostedIOCards.ForEach(cardDriver => cardDriver.IsFitted = isConnected);
            UpdateConnectionStatuses();
        }
        void OnCardIsActiveChanged(object sender, EventArgs e)
        {
            // Only the card that raised the event is updated. A sender that is not a CardDriver
            // makes the cast throw.
            UpdateConnectionStatus(((CardDriver)sender));
        }

        void OnInteropModeChanged(object sender, EventArgs e)
        {
            UpdateConnectionStatuses();
        }

        public void RefreshIONames(bool includePrefix)
        {
            m_internalDeviceInputOutputs.ApplyNames(includePrefix);
            m_internalDeviceInputOutputsIndependentOfCards.ApplyNames(includePrefix);
        }

        /// <summary>
        /// An iterator that yields the analogue collection first, then the RENSAVIA one. Each
        /// enumeration yields the same two instances.
        /// </summary>
        public IEnumerable<DeviceIOCollection> DeviceIOCollections
        {
            get
            {
                yield return m_internalDeviceInputOutputs;
                yield return m_internalDeviceInputOutputsIndependentOfCards;
            }
        }

        public override string ToString()
        {
            return "Internal I/O";
        }

        public bool DataChanged
        {
            // True while any host has had a settings change since its last ResetDataChanged.
            get { return m_routerCardHosts.Any(o => o.DataChanged); }
        }

        public void ResetDataChanged()
        {
            foreach(RouterCardHost routerCardHost in m_routerCardHosts)
            {
                routerCardHost.ResetDataChanged();
            }
        }

        public InternalIOSettings[] CurrentSnapshot
        {
            get { return m_routerCardHosts.Select(o => o.CurrentSnapshot).ToArray(); }
        }

        public RouterCardHost[] RouterCardHosts
        {
            // Returns a copy, so callers cannot replace entries in the driver's own array. The
            // host objects themselves are shared.
            get { return m_routerCardHosts.ToArray(); }
        }

        /// <summary>
        /// Entries beyond the number of hosts are ignored, and hosts beyond the snapshot's length
        /// are left unchanged. Every entry is tried even after a failure, and the result is false
        /// if any host rejects its entry. Example: three entries and two hosts means entry 2 is
        /// skipped and the result depends on hosts 0 and 1. A null snapshot throws
        /// NullReferenceException.
        /// </summary>
        public bool LoadSnapshot(InternalIOSettings[] snapshot)
        {
            var success = true;
            for(int idx = 0; idx < snapshot.Length; idx++)
            {
                if(idx < m_routerCardHosts.Length && !m_routerCardHosts[idx].LoadSnapshot(snapshot[idx]))
                {
                    success = false;
                }
            }
            return success;
        }

        public void ClearSnapshotableData()
        {
            foreach(RouterCardHost routerCardHost in m_routerCardHosts)
            {
                routerCardHost.ClearSnapshotableData();
            }
        }
    }
}
