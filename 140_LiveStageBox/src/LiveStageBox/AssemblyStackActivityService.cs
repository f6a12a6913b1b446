/*
 * Base driver for stage boxes that sit on a MADI host, built around one router card that it
 * creates, owns and disposes. The driver claims a 1024-word memory block starting at 0:
 * memory-window changes in that block go to the card, and the online state is recomputed from the
 * host state, the card's active flag and whether the stamped words in the block still match the
 * card. Events from the card (signal flows, active state and firmware versions) are forwarded into
 * the driver's own state. I/O is built in order: audio by the base class, then GPIO and MIDI on
 * sub-hosts 2 and 3. Firmware data lists the router card first, then each hosted I/O card.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IOCard;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.IO;
using PRIRORA.RouterCard.Midi;
using PRIRORA.TalbeVik.IO;
using PRIRORA.UtilsLib;

namespace LiveStageBox
{
    internal abstract class AssemblyStackActivityService : BulkIODeviceDriver, IControllableDevice, IMemoryContext, IHandlesAsyncMemoryChanges, IHostsRouterCard, IDaisyChainable
    {
        /// <summary>
        /// Display names for the three I/O groups, used as sub-host labels; BulkIOName always uses
        /// the Audio entry.
        /// </summary>
        private static readonly Dictionary<WindowSettingsActivityService, string> BulkIONames = new Dictionary<WindowSettingsActivityService, string>
        {
            { WindowSettingsActivityService.Audio, "Audio" },
            { WindowSettingsActivityService.Gpio, "GPIO" },
            { WindowSettingsActivityService.Midi, "MIDI" },
        };

        /// <summary>
        /// Created in the constructor with index 0 and disposed only on a disposing call; memory,
        /// I/O, settings and firmware queries are all delegated to it.
        /// </summary>
        private readonly Card041 _router;
        private bool _isDaisyChained;
        private ReaderWriter _readerWriter;
        private ushort _indexInChain;

        /// <summary>
        /// The card's handlers are attached before SignalFlows is copied, so any later change
        /// reaches the driver through _router_SignalFlowsChanged.
        /// </summary>
        protected AssemblyStackActivityService(IHostsDevices host, ushort index, Configuration configuration)
            : base(host)
        {
            IndexInChain = index;
            ReaderWriter = new ReaderWriter(this);
            _router = new Card041(this, configuration, 0);
            _router.SignalFlowsChanged += _router_SignalFlowsChanged;
            _router.IsActiveChanged += _router_CardIsActiveChanged;
            _router.FirmwareVersionsChanged += _router_FirmwareVersionsChanged;
            SignalFlows = _router.SignalFlows;
        }

        public override ushort IndexOnHost => IndexInChain;

        public Card041 BuildEditorAndClonePane
            => _router;

        /// <summary>
        /// Same instance as BuildEditorAndClonePane, exposed under the IHostsRouterCard member.
        /// </summary>
        public Card041 RouterCard => BuildEditorAndClonePane;

        public ReaderWriter ReaderWriter
        {
            get { return _readerWriter; }
            private set { _readerWriter = value; }
        }

        /// <summary>
        /// Together with BlockOffset this defines the device's memory range, 0 to 1023, used by
        /// OperatesInMemoryLocation, HandleMemoryChanged and RefreshIsOnline.
        /// </summary>
        public uint BlockSize => 1024;

        public uint BlockOffset => 0;

        public System.Text.Encoding TextEncoding => System.Text.Encoding.Unicode;

        /// <summary>
        /// Yields null when there is no Host; otherwise it reads the controller of the host's
        /// MadiConnector service.
        /// </summary>
        public MemoryController MemoryController => Host?.Services.Get<MadiConnector>().MemoryController;

        IDaisyChainable IMemoryContext.DaisyChainElement => this;

        public IProvidesOperatingLevel OperatingLevel
            => Environment?.Services.Get<IProvidesOperatingLevel>();

        public override CommunicationsProtocol CommunicationsProtocol
            => MadiCommunicationsProtocol.Instance;

        protected override string BulkIOName => BulkIONames[WindowSettingsActivityService.Audio];

        /// <summary>
        /// The setter does nothing when the value is unchanged. Otherwise it resets Name to
        /// DefaultName, unless the user has given a custom name.
        /// </summary>
        bool IDaisyChainable.IsDaisyChained
        {
            get { return _isDaisyChained; }
            set
            {
                if (_isDaisyChained == value)
                {
                    return;
                }
                _isDaisyChained = value;
                if (!HasCustomName)
                {
                    Name = DefaultName;
                }
            }
        }

        public ushort IndexInChain
        {
            get { return _indexInChain; }
            private set { _indexInChain = value; }
        }

        /// <summary>
        /// The try/finally makes sure base.Dispose runs even if disposing the router card throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    BuildEditorAndClonePane.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        bool IControllableDevice.OperatesInMemoryLocation(uint memoryLocation)
        {
            // Half-open range check: with offset 0 and size 1024, location 1023 is inside and 1024
            // is not.
            return memoryLocation >= BlockOffset && memoryLocation < BlockOffset + BlockSize;
        }

        /// <summary>
        /// After the base handling, the card's name-in-memory is pointed at the current NetHost.
        /// The fallback is set only when that host is non-null, and nothing happens when the card
        /// has no NameInMemory.
        /// </summary>
        protected override void HandleEnvironmentChanged()
        {
            base.HandleEnvironmentChanged();
            Trace.TraceEvent(TraceEventType.Start, 0, "HandleEnvironmentChanged \"{0}\"", this);
            try
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "HandleEnvironmentChanged \"{0}\" updating I/O Net Host", this);
                var netHost = NetHost;
                var nameInMemory = BuildEditorAndClonePane.NameInMemory;
                if (nameInMemory != null)
                {
                    nameInMemory.NameableObject = netHost;
                    if (netHost != null)
                    {
                        nameInMemory.Fallback = NameFallback;
                    }
                }
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "HandleEnvironmentChanged \"{0}\"", this);
            }
        }

        /// <summary>
        /// Creates the audio sub-host with index 1 (matching Audio = 1), stores it in BulkIOSubHost
        /// and returns it.
        /// </summary>
        protected SubHost InsertDockingPaneAndClonePane(Host host)
            => BulkIOSubHost = new SubHost(host, 1, BulkIOName);

        protected override void BuildAndRegisterIO(Host netHost)
        {
            // The base call builds the audio I/O first; GPIO and MIDI follow in that order.
            base.BuildAndRegisterIO(netHost);

            // building of Gpio Io
            BuildAndRegisterGpio(netHost);

            // building of MIDI Io
            BuildAndRegisterMidi(netHost);
        }

        private void BuildAndRegisterGpio(Host netHost)
        {
            // Sub-host index 2 matches WindowSettingsActivityService.Gpio.
            var hostIo = new SubHost(netHost, 2, BulkIONames[WindowSettingsActivityService.Gpio]);

            var gpioIo = BuildEditorAndClonePane.BuildGpiIO(hostIo, Environment);

            // The I/O collection is attached to this driver before it is registered as routable
            // with the environment.
            AttachIO(gpioIo.DeviceIOCollection, true);
            gpioIo.RegisterRoutableIO(Environment);
        }

        private void BuildAndRegisterMidi(Host netHost)
        {
            var hostIo = new SubHost(netHost, 3, BulkIONames[WindowSettingsActivityService.Midi]);

            // The MIDI controller is looked up by the host's Id; this step dereferences
            // Environment and Host without null checks.
            var midiController = Environment.Services.Get<IHasMidiControllers>().GetMidiController(Host.Id);
            var midiIo = BuildEditorAndClonePane.BuildMidiIO(hostIo, Environment, midiController, IndexOnHost);

            AttachIO(midiIo.DeviceIOCollection, true);
            midiIo.RegisterRoutableIO(Environment);
        }

        /// <summary>
        /// Throws when the window's start falls outside the block. With BlockOffset 0, a window
        /// starting at 1024 gives localAddress 1024 and is rejected.
        /// </summary>
        public bool HandleMemoryChanged(MemoryWindow memoryWindow)
        {
            var localAddress = memoryWindow.StartAddress - BlockOffset;
            if (localAddress >= BlockSize)
            {
                throw new ArgumentException("Memory window is not within range of this stage box", "memoryWindow");
            }
            // The card's active state is captured before the window is processed, so an
            // inactive-to-active change caused by this window sets WasAutoDetected. If the card
            // does not handle the window, false is returned and the flag is left unchanged.
            var cardIsActive = BuildEditorAndClonePane.IsActive;
            if (!BuildEditorAndClonePane.HandleMemoryChanged(memoryWindow, localAddress))
            {
                return false;
            }
            if (!cardIsActive && BuildEditorAndClonePane.IsActive)
            {
                WasAutoDetected = true;
            }
            return true;
        }


        /// <summary>
        /// I/O settings are tried first and end the call when accepted. Otherwise the card's
        /// general settings are applied (its result is ignored) and the base class decides the
        /// return value.
        /// </summary>
        public override bool ApplySettings(int settingsIndex, object settings)
        {
            if (BuildEditorAndClonePane.TryApplyIOSettings(settingsIndex, settings))
            {
                return true;
            }

            BuildEditorAndClonePane.TryApplySettings(settingsIndex, settings);
            return base.ApplySettings(settingsIndex, settings);
        }

        /// <summary>
        /// Returns false with a null array when Host or Environment is missing.
        /// </summary>
        public override bool GetFirmwareVersions(out VersionData[] versionDatas)
        {
            var host = Host;
            if (host == null)
            {
                versionDatas = null;
                return false;
            }

            var environment = Environment;
            if (environment == null)
            {
                versionDatas = null;
                return false;
            }
            var b = environment.Services.Get<IBuildsFirmwareVersionData>();
            var madiNode = host.Id;
            // Host Id 0 gives "(MADI 1) " followed by the classification name, because node
            // numbers are shown counting from 1.
            var componentName = "(MADI " + (madiNode + 1) + ") " + Classification.Name;
            var cards = new List<VersionData> { b.Get041VersionData(new VersionedComponentInfo(componentName, BuildEditorAndClonePane.FirmwareVersion, madiNode, IndexOnHost, false)) };
            // The router card's entry comes first, followed by one entry per hosted I/O card.
            cards.AddRange(ProcessActionAndClonePane(b, componentName));
            versionDatas = cards.ToArray();
            Trace.TraceEvent(TraceEventType.Information, 0, "Read firmware versions {0}", versionDatas.Select(vd => string.Format("{0}: {1}", vd.Name, vd.CurrentVersion)).AsString(false, false, " "));
            return true;
        }

        /// <summary>
        /// Lazy iterator: null card slots are skipped, and the slot index i is passed along so each
        /// entry keeps its position. An unknown variant throws NotSupportedException while the
        /// sequence is being enumerated, which happens in AddRange within GetFirmwareVersions.
        /// </summary>
        private IEnumerable<VersionData> ProcessActionAndClonePane(IBuildsFirmwareVersionData b, string componentName)
        {
            var device = Host;
            if (device == null)
            {
                yield break;
            }
            var madiNode = device.Id;
            var eioCards = BuildEditorAndClonePane.HostedIOCards;
            for (var i = 0; i < eioCards.Length; i++)
            {
                var eio = eioCards[i];
                if (eio == null)
                {
                    continue;
                }
                var info = new VersionedComponentInfo(componentName, eio.FirmwareVersion, madiNode, IndexOnHost, false);
                switch (eio.IOCardConfiguration.Variant)
                {
                    case Variant.Mix023:
                        yield return b.Get023VersionData(info, i);
                        break;
                    case Variant.Mix053:
                        yield return b.Get053VersionData(info, i);
                        break;
                    default:
                        throw new NotSupportedException("I/O card variant " + eio.IOCardConfiguration.Variant);
                }
            }
        }
        /// <summary>
        /// Checks run in order: host online, then card active, then card confirmed in memory. The
        /// first check that fails marks the device offline and logs why; only if all pass is it
        /// online.
        /// </summary>
        protected sealed override void RefreshIsOnline()
        {
            if (!HostIsOnline)
            {
                IsOnline = false;
                Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because host is offline", this);
                return;
            }
            if (!BuildEditorAndClonePane.IsActive)
            {
                IsOnline = false;
                Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because router card is offline", this);
                return;
            }
            // Reads the stamped words for the whole block so the card can check that its
            // configuration is still present.
            var storedWords = ReaderWriter.GetStampedWords(BlockOffset, BlockSize);
            if (!BuildEditorAndClonePane.ConfirmIsInMemory(storedWords))
            {
                IsOnline = false;
                Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because detected router card configuration is invalid", this);
                return;
            }
            IsOnline = true;
            Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: device is online", this);
        }

        private void _router_SignalFlowsChanged(object sender, EventArgs e)
        {
            SignalFlows = _router.SignalFlows;
        }

        /// <summary>
        /// A change in the card's active state can change whether the device is online, so the
        /// state is recomputed.
        /// </summary>
        private void _router_CardIsActiveChanged(object sender, EventArgs e)
        {
            RefreshIsOnline();
        }

        private void _router_FirmwareVersionsChanged(object sender, EventArgs e)
        {
            OnFirmwareVersionsChanged();
        }

        /// <summary>
        /// Passed as the NameInMemory fallback in HandleEnvironmentChanged.
        /// </summary>
        private string NameFallback()
        {
            return DefaultName;
        }

        /// <summary>
        /// The values 1 to 3 match the literal sub-host indices used when the audio, GPIO and MIDI
        /// sub-hosts are created.
        /// </summary>
        public enum WindowSettingsActivityService
        {
            /// <summary>
            /// Index of the I/O port in the list of identified ports for the given I/O netHost 
            /// </summary>
            Audio = 1,
            Gpio = 2,
            Midi = 3,
        }
    }
}
