using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard;
using PRIRORA.RalneRen.Platform.IO;
using PRIRORA.TalbeVik.IO;
using PRIRORA.UtilsLib;

namespace LiveStageBox
{
    /// <summary>
    /// Partial implementation of a StageBox
    /// </summary>
    internal abstract class StageBoxDriver : BulkIODeviceDriver, IControllableDevice, IMemoryContext, IHandlesAsyncMemoryChanges, IHostsRouterCard, IDaisyChainable
    {
        /// <summary>
        /// Created once in the constructor and disposed with this driver. Every hosted card, signal
        /// flow and online check goes through it.
        /// </summary>
        readonly Card041 routerCard;
        bool isDaisyChained;
        ReaderWriter readerWriter;
        ushort indexInChain;

        /// <summary>
        /// Constructor to create a stage box driver
        /// </summary>
        /// <param name="host">Host of the device</param>
        /// <param name="chainIndex">Index of device in chain</param>
        /// <param name="configuration">Router card configuration</param>
        protected StageBoxDriver(IHostsDevices host, ushort chainIndex, Configuration configuration)
            : base(host)
        {
            IndexInChain = chainIndex;
            // Must be set before the router card is created, because the card is built with this
            // driver as its context and may read memory through ReaderWriter.
            ReaderWriter = new ReaderWriter(this);

            routerCard = new Card041(this, configuration, 0);

            // register with initial state
            RouterCard041.SignalFlowsChanged += OnRouterCardSignalFlowsChanged;
            RouterCard041.IsActiveChanged += OnRouterCardIsActiveChanged;
            RouterCard041.FirmwareVersionsChanged += OnRouterCardFirmwareVersionsChanged;

            // initial properties
            SignalFlows = RouterCard041.SignalFlows;
        }

        /// <summary>
        /// Supplies the display name for each subhost index. BulkIOName and both Register methods
        /// look names up here, so each index they use needs an entry.
        /// </summary>
        static readonly Dictionary<SubHostIndex, string> subHostNames = new Dictionary<SubHostIndex, string>()
        {
            {SubHostIndex.AudioSubHost, "Audio"},
            {SubHostIndex.GpioSubHost, "GPIO"},
            {SubHostIndex.MidiSubHost, "MIDI" },     
        };
        #region IDaisyChainable Members

        /// <summary>
        /// Index of device on this Host
        /// </summary>
        public override ushort IndexOnHost { get { return IndexInChain; } }

        /// <summary>
        /// Router card of this stage box
        /// </summary>
        public Card041 RouterCard041 { get { return routerCard; } }

        /// <summary>
        /// Router card of this stage box
        /// </summary>
        public Card041 RouterCard { get { return RouterCard041; } }

        #endregion

        /// <summary>
        /// Reader/Writer of memory
        /// </summary>
        public ReaderWriter ReaderWriter { get { return readerWriter; } private set { readerWriter = value; } }

        /// <summary>
        /// Block size in memory
        /// </summary>
        public uint BlockSize { get { return 0x400; } }

        /// <summary>
        /// Block offset in memory
        /// </summary>
        public uint BlockOffset { get { return 0; } }

        /// <summary>
        /// Encoding used to interpret bytes from memory
        /// </summary>
        public Encoding TextEncoding { get { return Encoding.Unicode; } }

        /// <summary>
        /// Memory controller
        /// </summary>
        public MemoryController MemoryController
        {
            // Returns null while the driver has no Host instead of throwing.
            get
            {
                var host = Host;
                if (host == null) return null;
                return host.Services.Get<MadiConnector>().MemoryController;
            }
        }

        #region IMemoryContext Members

        IDaisyChainable IMemoryContext.DaisyChainElement { get { return this; } }

        /// <summary>
        /// Operating level of device if supported
        /// </summary>
        public IProvidesOperatingLevel OperatingLevel 
        { 
            get 
            { 
                var environment = Environment;
                if (environment == null) return null;
                return environment.Services.Get<IProvidesOperatingLevel>(); 
            } 
        }

        #endregion

        /// <summary>
        /// Communication protocol
        /// </summary>
        public override CommunicationsProtocol CommunicationsProtocol { get { return MadiCommunicationsProtocol.Instance; } }

        /// <summary>
        /// Get the name of bulk IO 
        /// </summary>
        protected override string BulkIOName { get { return subHostNames[SubHostIndex.AudioSubHost]; } }

        #region IDaisyChainable Members

        /// <summary>
        /// Changing chain state can change DefaultName, so an uncustomised name is refreshed.
        /// Setting the same value again does nothing.
        /// </summary>
        bool IDaisyChainable.IsDaisyChained
        {
            get { return isDaisyChained; }
            set
            {
                if (isDaisyChained == value) return;
                isDaisyChained = value;
                if (!HasCustomName) Name = DefaultName;
            }
        }

        /// <summary>
        /// Index of device in chain of address equivalent objects
        /// </summary>
        public ushort IndexInChain { get { return indexInChain; } private set { indexInChain = value; } }

        #endregion

        /// <summary>
        /// Dispose object
        /// /// </summary>
        /// <param name="disposing">True to relase dependend resources</param>
        protected override void Dispose(bool disposing)
        {
            // base.Dispose runs in finally so that the base class still cleans up if disposing the
            // router card throws.
            try
            {
                if (disposing)
                {
                    RouterCard041.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #region IControllableDevice Members

        /// <summary>
        /// Identify if the device address space contains a given memory location
        /// </summary>
        /// <param name="memoryLocation">Memory location</param>
        /// <returns>True if this device covers the memory location</returns>
        bool IControllableDevice.OperatesInMemoryLocation(uint memoryLocation)
        {
            // The range is half-open: with offset 0 and block size 0x400, locations 0 to 0x3FF
            // match and 0x400 does not.
            return memoryLocation >= BlockOffset 
                && memoryLocation < BlockOffset + BlockSize; 
        }

        #endregion

        /// <summary>
        /// Update object
        /// </summary>
        protected override void HandleEnvironmentChanged()
        {
            base.HandleEnvironmentChanged();

            Trace.TraceEvent(TraceEventType.Start, 0, "HandleEnvironmentChanged \"{0}\"", this);

            // The start and stop traces are always paired, even if rebinding the name throws.
            try
            {
                Trace.TraceEvent(TraceEventType.Information, 0,
                    "HandleEnvironmentChanged \"{0}\" updating I/O Net Host", this);
                var netHost = NetHost;
                var nameStringInMemory = RouterCard041.NameInMemory;
                // The name string is rebound to the current net host. The fallback to DefaultName
                // is only set while a net host exists.
                if (nameStringInMemory != null)
                {
                    nameStringInMemory.NameableObject = netHost;
                    if (netHost != null)
                        nameStringInMemory.Fallback = GetDefaultName;
                }
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "HandleEnvironmentChanged \"{0}\"", this);
            }
        }

        /// <summary>
        /// Create the audio subhost and set it as bulk IO subhost
        /// </summary>
        /// <param name="host">Stage box host</param>
        protected SubHost BuildSubHostAndRegister(Host host)
        {
            // The result is stored in BulkIOSubHost as well as returned, so callers get the same
            // instance the base class uses.
            return BulkIOSubHost = new SubHost(host, (ushort)SubHostIndex.AudioSubHost, BulkIOName);
        }

        #region IIOBuilder Members

        /// <summary>
        /// Build stage box IO
        /// </summary>
        /// <param name="netHost"></param>
        /// <returns></returns>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            // The audio IO is built by the base class first, then the GPIO and MIDI subhosts are
            // added.
            base.BuildAndRegisterIO(netHost);
            RegisterGpiAndAGpo(netHost);
            RegisterMidiIn(netHost);
        }
        #endregion

        void RegisterGpiAndAGpo(Host host)
        {
            var gpIoSubHost = new SubHost(host, (ushort)SubHostIndex.GpioSubHost, subHostNames[SubHostIndex.GpioSubHost]);
            var ioDriver = RouterCard041.BuildGpiIO(gpIoSubHost, Environment);
            AttachIO(ioDriver.DeviceIOCollection, true);
            ioDriver.RegisterRoutableIO(Environment);
        }

        void RegisterMidiIn(Host host)
        {
            var midiIoSubHost = new SubHost(host, (ushort)SubHostIndex.MidiSubHost, subHostNames[SubHostIndex.MidiSubHost]);
            // Needs both Environment and Host to be non-null at this point. The MIDI controller is
            // looked up by the host id.
            var midiController = Environment.Services.Get<IHasMidiControllers>().GetMidiController(Host.Id);
            var ioDriver = RouterCard041.BuildMidiIO(midiIoSubHost, Environment, midiController, IndexOnHost);
            AttachIO(ioDriver.DeviceIOCollection, true);
            ioDriver.RegisterRoutableIO(Environment);
        }

        /// <summary>
        /// Handle memory changes
        /// </summary>
        /// <param name="memoryWindow">Memory window with changes</param>
        /// <returns>True if this stage box has handled the memory changes</returns>
        public bool HandleMemoryChanged(MemoryWindow memoryWindow)
        {
            // check we are in stage box's memory range
            var address = memoryWindow.StartAddress - BlockOffset;
            // The check is unsigned: a start address below BlockOffset wraps around to a large
            // value, so it is rejected as well.
            if (address >= BlockSize)
                throw new ArgumentException("Memory window is not within range of this stage box", "memoryWindow");

            // The state is captured before the card handles the change, so that an
            // offline-to-active transition can be detected and the device marked auto-detected.
            var wasOnline = RouterCard041.IsActive;

            if (!RouterCard041.HandleMemoryChanged(memoryWindow, address))
                return false;

            if (!wasOnline && RouterCard041.IsActive)
                WasAutoDetected = true;

            return true;
        }

        #region IDriver Members

        /// <summary>
        /// Apply settings to this driver
        /// </summary>
        /// <param name="settingsIndex"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public override bool ApplySettings(int settingsIndex, object settings)
        {
            // apply to I/O cards
            if (RouterCard041.TryApplyIOSettings(settingsIndex, settings)) return true;

            // apply to self
            RouterCard041.TryApplySettings(settingsIndex, settings);

            // I/O card settings short-circuit with true. Otherwise the router card's own result is
            // ignored, and the outcome depends only on the base class.
            if (!base.ApplySettings(settingsIndex, settings))
                return false;

            return true;
        }

        #endregion

        #region ICanProvideFirmwareVersions Members

        /// <summary>
        /// Get firmware versions associated with this device
        /// </summary>
        /// <returns>Firmware versions or null</returns>
        public override bool GetFirmwareVersions(out VersionData[] versionDatas)
        {
            // Without a Host or Environment no versions can be built, so the method reports false
            // with a null array.
            var id = Host;
            if (id == null) { versionDatas = null; return false; }
            var environment = Environment;
            if (environment == null) { versionDatas = null; return false; }
            var firmwareVersions = environment.Services.Get<IBuildsFirmwareVersionData>();
            var host = id.Id;
            // The host id is zero-based and the label is one-based, so id 0 gives "(MADI 1) "
            // followed by the classification name.
            var displayName = "(MADI " + (host + 1) + ") " + Classification.Name;

            // The router card's entry always comes first, followed by one entry for each occupied
            // hole.
            var results = new List<VersionData>(3)
            {
                firmwareVersions.Get041VersionData(new VersionedComponentInfo(displayName, RouterCard041.FirmwareVersion, host, IndexOnHost))
            };
            results.AddRange(GetHostedCardVersions(firmwareVersions, displayName));

            versionDatas = results.ToArray();
            Trace.TraceEvent(TraceEventType.Information, 0, "Read firmware versions {0}",
                versionDatas.Select(v => string.Format("{0}: {1}", v.Name, v.CurrentVersion)).AsString(false, false, " "));
            return true;
        }

        /// <summary>
        /// Get Firmware Versions for Hosted Components
        /// </summary>
        /// <param name="firmwareVersions">Firmware version builder</param>
        /// <param name="displayName">Display name</param>
        /// <returns>Enumerable of VersionData</returns>
        IEnumerable<VersionData> GetHostedCardVersions(IBuildsFirmwareVersionData firmwareVersions, string displayName)
        {
            var id = Host;
            // Stops early without yielding anything when there is no host.
            if (id == null) yield break;
            var hostId = id.Id;

            var hostedCards = RouterCard041.HostedIOCards;
            // The hole index is passed through so each card's version can be told apart by its
            // slot. Empty holes are skipped.
            for (var holeIndex = 0; holeIndex < hostedCards.Length; holeIndex++)
            {
                var hostedCard = hostedCards[holeIndex];
                if (hostedCard == null) continue;
                var vStage = new VersionedComponentInfo(displayName,
                    hostedCard.FirmwareVersion, hostId, IndexOnHost);
                switch (hostedCard.IOCardConfiguration.Variant)
                {
                    case Variant.Audio041:
                        yield return firmwareVersions.Get023VersionData(vStage,
                            holeIndex);
                        break;
                    case Variant.Midi041:
                        yield return firmwareVersions.Get053VersionData(vStage,
                            holeIndex);
                        break;
                    // Only audio and MIDI card variants are expected. Any other variant throws
                    // while the results are being enumerated in GetFirmwareVersions.
                    default:
                        throw new NotSupportedException("I/O card variant " + hostedCard.IOCardConfiguration.Variant);
                }
            }
        }
        #endregion

        /// <summary>
        /// Refresh driver's offline/online state.
        /// </summary>
        protected sealed override void RefreshIsOnline()
        {
            // The checks run from cheapest to most expensive. Host state and card activity are
            // checked before reading the whole block to confirm the card configuration is still in
            // memory.
            if (!HostIsOnline)
            {
                IsOnline = false;
                Trace.TraceEvent(TraceEventType.Information, 0,
                    "{0} RefreshIsOnline: offline because host is offline", this);
                return;
            }
            if (!RouterCard041.IsActive)
            {
                IsOnline = false;
                Trace.TraceEvent(TraceEventType.Information, 0,
                    "{0} RefreshIsOnline: offline because router card is offline", this);
                return;
            }
            var readValues = ReaderWriter.GetStampedWords(BlockOffset, BlockSize);
            if (!RouterCard041.ConfirmIsInMemory(readValues))
            {
                IsOnline = false;
                Trace.TraceEvent(TraceEventType.Information, 0,
                    "{0} RefreshIsOnline: offline because detected router card configuration is invalid", this);
                return;
            }

            IsOnline = true;
            Trace.TraceEvent(TraceEventType.Information, 0,
                "{0} RefreshIsOnline: device is online", this);
        }

        /// <summary>
        /// These handlers are subscribed in the constructor, so driver state follows the router
        /// card's events.
        /// </summary>
        void OnRouterCardSignalFlowsChanged(object sender, EventArgs e) { SignalFlows = RouterCard041.SignalFlows; }
        void OnRouterCardIsActiveChanged(object sender, EventArgs e) { RefreshIsOnline(); }
        void OnRouterCardFirmwareVersionsChanged(object sender, EventArgs e) { OnFirmwareVersionsChanged(); }
        string GetDefaultName() { return DefaultName; }

        /// <summary>
        /// Idices in Host for subhosts representated by this device.
        /// </summary>
        public enum SubHostIndex
        {
            /// <summary>
            /// Index of audio subhost in Host
            /// </summary>
            AudioSubHost = 1,
            /// <summary>
            /// Index of GPIO subhost in Host
            /// </summary>
            GpioSubHost = 2,
            /// <summary>
            /// Index of MIDI subhost in Host
            /// </summary>
            MidiSubHost = 3,
        };
    }
}
