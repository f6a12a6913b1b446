/*
 * Base driver for a MADI stage box that owns one router card and connects it to memory handling,
 * IO building, settings and firmware reporting. The constructor creates the card with the given
 * configuration and subscribes to its signal flow, activity and firmware events. Those events are
 * forwarded to the driver's SignalFlows, its online state and its firmware-changed notification.
 * Memory changes whose start lies in the 1024-word block at offset 0 are passed to the card. The
 * driver is online only when the host is online, the card is active and the card confirms its
 * configuration in the block's stamped words.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IOCard;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.LiveStageBox
{
    /// <summary>
    /// Base device driver for a MADI stage box.
    /// </summary>
    internal abstract class StageBoxDeviceDriver
        : BulkIO.BulkIODeviceDriver,
            IControllableDevice,
            IMemoryContext,
            IHandlesAsyncMemoryChanges,
            IHostsRouterCard,
            IDaisyChainable
    {
        #region Constants

        /// <summary>
        /// One trace source shared by the detector and every stage box driver; the sealed Trace
        /// property returns it.
        /// </summary>
        internal static readonly SeverityTraceSource StageBoxTrace = new SeverityTraceSource("StageBox", true);

        /// <summary>
        /// Display names for the IO sub hosts. Each key's numeric value matches the sub host number
        /// used when that IO is built (1 audio, 2 GPIO, 3 MIDI), and indexing a missing key throws.
        /// </summary>
        private static readonly Dictionary<MemoryResourceId, string> IOIdNames = new Dictionary<MemoryResourceId, string>
        {
            { MemoryResourceId.BulkIO, "Audio" },
            { MemoryResourceId.GpioIO, "GPIO" },
            { MemoryResourceId.MidiIO, "MIDI" }
        };

        #endregion

        #region Fields

        /// <summary>
        /// Created once in the constructor and disposed in Dispose.
        /// </summary>
        private readonly Card041 iRouterCard;
        private bool isDaisyChained;
        private ReaderWriter readerWriter;
        private ushort indexInChain;

        #endregion

        #region Construction

        protected StageBoxDeviceDriver(IHostsDevices madi, ushort indexInChain, Configuration routerCardConfiguration)
            : base(madi)
        {
            // The chain index also serves as IndexOnHost, which is later passed when building MIDI
            // IO and firmware entries.
            IndexInChain = indexInChain;

            ReaderWriter = new ReaderWriter(this);

            iRouterCard = new Card041(this, routerCardConfiguration, 0);

            // The handlers are attached before SignalFlows is copied, so the copy is then kept
            // current by SignalFlowsChanged.
            RouterCard.SignalFlowsChanged += RouterCard_SignalFlowsChanged;
            RouterCard.IsActiveChanged += RouterCard_IsActiveChanged;
            RouterCard.FirmwareVersionsChanged += RouterCard_FirmwareVersionsChanged;

            SignalFlows = RouterCard.SignalFlows;
        }

        #endregion

        #region Properties

        public override ushort IndexOnHost => IndexInChain;

        /// <summary>
        /// HostedRouterCard and RouterCard both return this same card instance.
        /// </summary>
        public Card041 HostedRouterCard => iRouterCard;

        public Card041 RouterCard => HostedRouterCard;

        public ReaderWriter ReaderWriter
        {
            get => readerWriter;
            private set => readerWriter = value;
        }

        /// <summary>
        /// The size (in stamped words) of the block of memory used by this stage box.
        /// </summary>
        public uint BlockSize => 1024;

        /// <summary>
        /// The offset of this object's memory within its memory controller's total data block.
        /// </summary>
        public uint BlockOffset => 0U;

        /// <summary>
        /// Gets the text encoding used in this memory space.
        /// </summary>
        public System.Text.Encoding TextEncoding => System.Text.Encoding.Unicode;

        /// <summary>
        /// Gets the memory controller that manages this hardware device.
        /// </summary>
        public MemoryController MemoryController => Host?.Services.Get<PRIRORA.BulkIO.MadiConnector>().MemoryController;

        /// <summary>
        /// Gets the object in the memory daisy chain that represents this manager.
        /// </summary>
        IDaisyChainable IMemoryContext.DaisyChainElement => this;

        /// <summary>
        /// Gets the operating level service.
        /// </summary>
        public IProvidesOperatingLevel OperatingLevel => Environment?.Services.Get<IProvidesOperatingLevel>();

        /// <summary>
        /// Gets the Severity.TraceSource for the stage box log.
        /// </summary>
        public sealed override SeverityTraceSource Trace => StageBoxDeviceDriver.StageBoxTrace;

        /// <summary>
        /// Gets the communications protocol for this IODevice.
        /// </summary>
        public override CommunicationsProtocol CommunicationsProtocol => Madi.MadiCommunicationsProtocol.Instance;

        /// <summary>
        /// Gets the 'Audio' IO name.
        /// </summary>
        protected override string BulkIOName => IOIdNames[MemoryResourceId.BulkIO];

        /// <summary>
        /// Gets or sets the IDaisyChainable.IsDaisyChained property.
        /// </summary>
        bool IDaisyChainable.IsDaisyChained
        {
            get => isDaisyChained;
            set
            {
                // An unchanged value returns early, so the name is only re-evaluated on an actual
                // change.
                if (isDaisyChained == value)
                    return;

                isDaisyChained = value;
                // A name the user has customised is kept; otherwise the current DefaultName is
                // applied again.
                if (!HasCustomName)
                    Name = DefaultName;
            }
        }

        /// <summary>
        /// This object's index in the daisy chain.
        /// </summary>
        public ushort IndexInChain
        {
            get => indexInChain;
            private set => indexInChain = value;
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // The finally block ensures base disposal runs even if disposing the card throws. The
            // card is only disposed on the managed (disposing) path.
            try
            {
                if (disposing)
                    RouterCard.Dispose();
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Called by the .MemoryController to determine if this stage box wants to handle changes in the specified range
        /// of memory.
        /// </summary>
        bool IControllableDevice.OperatesInMemoryLocation(uint offset) => offset >= BlockOffset && offset < BlockOffset + BlockSize;

        /// <summary>
        /// Called by .Environment when the .Environment property is changed.
        /// </summary>
        protected override void HandleEnvironmentChanged()
        {
            base.HandleEnvironmentChanged();

            Trace.TraceEvent(TraceEventType.Start, 0, "HandleEnvironmentChanged \"{0}\"", this);

            try
            {
                Trace.TraceEvent(TraceEventType.Information, 0, "HandleEnvironmentChanged \"{0}\" updating I/O Net Host", this);

                var netHost = NetHost;
                var hostNameInMemory = RouterCard.NameInMemory;
                // With no name-in-memory object there is nothing to update, and the finally block
                // still traces Stop.
                if (hostNameInMemory == null)
                    return;

                hostNameInMemory.NameableObject = netHost;
                // The fallback is a lambda, so DefaultName is read each time it is called rather
                // than captured now.
                if (netHost != null)
                    hostNameInMemory.Fallback = () => DefaultName;
            }
            finally
            {
                Trace.TraceEvent(TraceEventType.Stop, 0, "HandleEnvironmentChanged \"{0}\"", this);
            }
        }

        /// <summary>
        /// Besides returning it, this stores the new sub host in BulkIOSubHost; number 1 matches
        /// MemoryResourceId.BulkIO.
        /// </summary>
        protected SubHost FormatBulkIOSubHost(Host netHost) => BulkIOSubHost = new SubHost(netHost, 1, BulkIOName);

        /// <summary>
        /// Initialises this madi.DeviceDriver's IO data, then updates it with the supplied .net.Host.
        /// </summary>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            // The base class builds the audio IO first, then GPIO and MIDI are added as sub hosts
            // 2 and 3.
            base.BuildAndRegisterIO(netHost);

            BuildAndRegisterGpio(netHost);
            BuildAndRegisterMidi(netHost);
        }

        private void BuildAndRegisterGpio(Host netHost)
        {
            var gpioSubHost = new SubHost(netHost, 2, IOIdNames[MemoryResourceId.GpioIO]);
            var gpioIO = RouterCard.BuildGpiIO(gpioSubHost, Environment);
            // The IO collection is attached to this driver before it is registered as routable in
            // the environment.
            AttachIO(gpioIO.DeviceIOCollection, true);

            gpioIO.RegisterRoutableIO(Environment);
        }

        private void BuildAndRegisterMidi(Host netHost)
        {
            var midiSubHost = new SubHost(netHost, 3, IOIdNames[MemoryResourceId.MidiIO]);
            // The MIDI controller is looked up by the host's id, so Host and Environment must both
            // be set when this runs.
            var midiController = Environment.Services.Get<IHasMidiControllers>().GetMidiController(Host.Id);
            var midiIO = RouterCard.BuildMidiIO(midiSubHost, Environment, midiController, IndexOnHost);
            AttachIO(midiIO.DeviceIOCollection, true);

            midiIO.RegisterRoutableIO(Environment);
        }

        public bool HandleMemoryChanged(MemoryWindow memoryWindow)
        {
            // The subtraction is unsigned, so an address below BlockOffset would wrap to a huge
            // value and fail the range check. Only the start address is checked. For example,
            // StartAddress 10 gives offset 10 and is handled, while 1030 gives 1030 ≥ 1024 and
            // throws.
            uint wordOffset = memoryWindow.StartAddress - BlockOffset;
            if (wordOffset >= BlockSize)
                throw new ArgumentException("Memory window is not within range of this stage box", nameof(memoryWindow));

            // Activity is captured before the card handles the change, so only a transition from
            // inactive to active sets WasAutoDetected. A change the card rejects leaves the flag
            // untouched.
            bool wasActive = RouterCard.IsActive;
            if (!RouterCard.HandleMemoryChanged(memoryWindow, wordOffset))
                return false;

            if (!wasActive && RouterCard.IsActive)
                WasAutoDetected = true;

            return true;
        }

        public override bool ApplySettings(int settingsIndex, object settings)
        {
            // IO settings take precedence; if the card applies them, nothing else is tried.
            if (RouterCard.TryApplyIOSettings(settingsIndex, settings))
                return true;

            // The card's general settings are attempted but their result is ignored, so the base
            // class decides the return value.
            RouterCard.TryApplySettings(settingsIndex, settings);

            if (!base.ApplySettings(settingsIndex, settings))
                return false;

            return true;
        }

        public override bool GetFirmwareVersions(out VersionData[] versionDatas)
        {
            // Both Host and Environment are needed to build the entries; without either, the out
            // array is null and the result is false.
            if (Host is null)
            {
                versionDatas = null;
                return false;
            }

            if (Environment is null)
            {
                versionDatas = null;
                return false;
            }

            var buildsFirmwareVersionData = Environment.Services.Get<IBuildsFirmwareVersionData>();

            var madiNumber = Host.Id;
            // The MADI number is shown one-based: Host.Id 0 gives "(MADI 1) …".
            string name = $"(MADI {madiNumber + 1}) {Classification.Name}";

            // The router card's own entry always comes first, followed by one entry per hosted IO
            // card.
            var versionDataList = new List<VersionData>(3)
            {
                buildsFirmwareVersionData.Get041VersionData(new VersionedComponentInfo(
                    name,
                    RouterCard.FirmwareVersion,
                    madiNumber,
                    IndexOnHost,
                    false))
            };
            // ListHostedIOVersionDatas is a lazy iterator, so its work, and any
            // NotSupportedException it throws, happens during this AddRange.
            versionDataList.AddRange(ListHostedIOVersionDatas(buildsFirmwareVersionData, name));

            versionDatas = versionDataList.ToArray();

            Trace.TraceEvent(TraceEventType.Information, 0, "Read firmware versions {0}",
                versionDatas.Select(versionData => string.Format("{0}: {1}", versionData.Name, versionData.CurrentVersion)).AsString(false, false, " "));

            return true;
        }

        /// <summary>
        /// The card's slot index is passed with each entry. Empty slots are skipped, and only the
        /// Digital023 and Digital053 variants are accepted; any other variant throws.
        /// </summary>
        private IEnumerable<VersionData> ListHostedIOVersionDatas(IBuildsFirmwareVersionData version, string key)
        {
            var madi = Host;
            if (madi is null)
                yield break;

            int madiId = madi.Id;
            var hostedIOCards = RouterCard.HostedIOCards;
            for (int cardIndex = 0; cardIndex < hostedIOCards.Length; cardIndex++)
            {
                var ioCard = hostedIOCards[cardIndex];
                if (ioCard is null)
                    continue;

                var versionInfo = new VersionedComponentInfo(key, ioCard.FirmwareVersion, madiId, IndexOnHost, false);
                switch (ioCard.IOCardConfiguration.Variant)
                {
                    case Variant.Digital023:
                        yield return version.Get023VersionData(versionInfo, cardIndex);
                        break;
                    case Variant.Digital053:
                        yield return version.Get053VersionData(versionInfo, cardIndex);
                        break;
                    default:
                        throw new NotSupportedException(
                            $"I/O card variant {ioCard.IOCardConfiguration.Variant}");
                }
            }
        }

        /// <summary>
        /// Calculates the .IsOnline state and updates the .IsOnline property.
        /// </summary>
        sealed protected override void RefreshIsOnline()
        {
            // The checks run in order (host online, card active, configuration confirmed in
            // memory), and the first one that fails sets the driver offline and logs the reason.
            if (!HostIsOnline)
            {
                IsOnline = false;
                Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because host is offline", this);
                return;
            }

            if (!RouterCard.IsActive)
            {
                IsOnline = false;
                Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because router card is offline", this);
                return;
            }

            // The whole block is read so the card can confirm its configuration against the
            // current stamped words.
            uint[] stampedWords = ReaderWriter.GetStampedWords(BlockOffset, BlockSize);
            if (!RouterCard.ConfirmIsInMemory(stampedWords))
            {
                IsOnline = false;
                Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: offline because detected router card configuration is invalid", this);
                return;
            }

            IsOnline = true;
            Trace.TraceEvent(TraceEventType.Information, 0, "{0} RefreshIsOnline: device is online", this);
        }

        private void RouterCard_SignalFlowsChanged(object sender, EventArgs e)
        {
            SignalFlows = RouterCard.SignalFlows;
        }

        private void RouterCard_IsActiveChanged(object sender, EventArgs e)
        {
            // A change in the card's activity re-evaluates the whole online state, not just the
            // card part.
            RefreshIsOnline();
        }

        private void RouterCard_FirmwareVersionsChanged(object sender, EventArgs e)
        {
            OnFirmwareVersionsChanged();
        }

        #region Nested Types

        /// <summary>
        /// Values double as the sub host numbers used for the audio, GPIO and MIDI IO.
        /// </summary>
        public enum MemoryResourceId
        {
            BulkIO = 1,
            GpioIO = 2,
            MidiIO = 3
        }

        #endregion
    }
}
