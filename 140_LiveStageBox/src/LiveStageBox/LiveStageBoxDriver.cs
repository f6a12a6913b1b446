using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IOCard;
using PRIRORA.LiveStageBox;
using PRIRORA.Madi;
using PRIRORA.RouterCard;
using PRIRORA.RouterCard.Midi;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.IO;

namespace LiveStageBox
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using PRIRORA.BulkIO;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Memory;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.LiveStageBox;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using PRIRORA.RouterCard;
    using PRIRORA.RouterCard.Midi;
    using PRIRORA.IOCard;
    using PRIRORA.TalbeVik;
    using PRIRORA.TalbeVik.IO;

    /// <summary>
    /// Stage box device driver.
    /// </summary>
    internal abstract class LiveStageBoxDriver : BulkIODeviceDriver, IControllableDevice, IMemoryContext,
                                                 IHandlesAsyncMemoryChanges, IHostsRouterCard, IDaisyChainable
    {
        /// <summary>
        /// Sub host kinds.
        /// </summary>
        public enum SubHostKind
        {
            Audio = 1,
            Gpio = 2,
            Midi = 3
        }

        #region Private Fields

        /// <summary>
        /// Map of sub host kinds to names.
        /// </summary>
        private static readonly Dictionary<SubHostKind, String> subHostNames =
            new Dictionary<SubHostKind, string>
            {
                { SubHostKind.Audio, "Audio" },
                { SubHostKind.Gpio, "GPIO" },
                { SubHostKind.Midi, "MIDI" }
            };

        /// <summary>
        /// The StageBox' Router card.
        /// </summary>
        private readonly Card041 routerCard;

        /// <summary>
        /// Is the device daisy chained?
        /// </summary>
        private bool isDaisyChained;

        /// <summary>
        /// The ReaderWriter for the device.
        /// </summary>
        private ReaderWriter readerWriter;

        /// <summary>
        /// The position of the stage box in the daisy chain.
        /// </summary>
        private UInt16 indexInChain;

        #endregion // Private Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveStageBoxDriver"/> class.
        /// </summary>
        /// <param name="host">The MADI I/O card this stage box is connected to.</param>
        /// <param name="indexInChain">The position of the stage box in the daisy chain.</param>
        /// <param name="configuration">The router card configuration.</param>
        protected LiveStageBoxDriver(IHostsDevices host, UInt16 indexInChain, Configuration configuration)
            : base(host)
        {
            // The index and the ReaderWriter are set before the router card is created, because
            // the card receives this driver as its memory context.
            IndexInChain = indexInChain;
            ReaderWriter = new ReaderWriter(this);
            routerCard = new Card041(this, configuration, 0);
            // These handlers are attached to a card that this driver owns and disposes of, so they
            // are not detached separately.
            RouterCard041.SignalFlowsChanged += HandleRouterCardSignalFlowsChanged;
            RouterCard041.IsActiveChanged += HandleRouterCardIsActiveChanged;
            RouterCard041.FirmwareVersionsChanged += HandleRouterCardFirmwareVersionsChanged;

            // The base flows are seeded once here. After that, only the SignalFlowsChanged handler
            // keeps them in step with the router card.
            base.SignalFlows = RouterCard041.SignalFlows;
        }

        #endregion // Constructors

        internal static readonly SeverityTraceSource StageBoxTrace = new SeverityTraceSource("StageBox");

        #region IHostsRouterCard Members

        /// <summary>
        /// Gets the stage box' index on its parent card.
        /// </summary>
        public override UInt16 IndexOnHost
        {
            get
            {
                return IndexInChain;
            }
        }

        /// <summary>
        /// Gets the stage box' Router card.
        /// </summary>
        public Card041 RouterCard041
        {
            get
            {
                return routerCard;
            }
        }

        /// <summary>
        /// Gets the MADI (Router) card.
        /// </summary>
        public Card041 RouterCard
        {
            get
            {
                return RouterCard041;
            }
        }

        #endregion // IHostsRouterCard Members

        #region IDaisyChainable Members

        /// <summary>
        /// Gets or sets a value indicating whether the device is daisy chained.
        /// </summary>
        bool IDaisyChainable.IsDaisyChained
        {
            get
            {
                return this.isDaisyChained;
            }

            set
            {
                // Setting the same value again does nothing, which avoids renaming the device
                // needlessly.
                if (this.isDaisyChained == value)
                {
                    return;
                }

                this.isDaisyChained = value;

                // A name the user has chosen survives a change in daisy-chain state. Only the
                // generated default name is refreshed.
                if (!this.HasCustomName)
                {
                    this.Name = this.DefaultName;
                }
            }
        }

        /// <summary>
        /// Gets the position of the stage box in the daisy chain.
        /// </summary>
        public UInt16 IndexInChain
        {
            get
            {
                return this.indexInChain;
            }

            private set
            {
                this.indexInChain = value;
            }
        }

        #endregion // IDaisyChainable Members

        #region Public Properties

        /// <summary>
        /// Gets  the Reader/Writer to be used for memory IO.
        /// </summary>
        public ReaderWriter ReaderWriter
        {
            get
            {
                return readerWriter;
            }

            private set
            {
                readerWriter = value;
            }
        }

        /// <summary>
        /// Gets the block size in 32 bit words.
        /// </summary>
        /// <remarks>
        /// An actual value is send to all four stage boxes in the rack in the root memory
        /// all devices are listening to.Therefore all stage box devices need to return this
        /// same value.
        /// </remarks>
        public uint BlockSize
        {
            get
            {
                // All boxes in the rack listen to the same root memory, so every driver must
                // report this same value. Changing it for one model would break the shared block
                // layout.
                return 1024;
            }
        }

        /// <summary>
        /// Gets a word offset in the memory indicating the start of a slice in the 
        /// unified memory of the device to be used for memory IO. (in 32 bit words).
        /// </summary>
        public UInt32 BlockOffset
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Gets the text encooding to be used for host commands.
        /// </summary>
        public Encoding TextEncoding
        {
            get
            {
                return Encoding.Unicode;
            }
        }

        /// <summary>
        /// Gets a reference to the memory controller.
        /// </summary>
        public MemoryController MemoryController
        {
            get
            {
                IHostsDevices host = Host;
                // This returns null while the device has no host. It assumes every host provides a
                // MadiConnector service.
                return host == null ? null : host.Services.Get<MadiConnector>().MemoryController;
            }
        }

        /// <summary>
        /// Gets the element of which derives the daisy chain the instance is part of.
        /// </summary>
        /// <remarks>
        /// The first DaisyChainElement is the device directly connected to the
        /// host. Null or this are possible return values, depending of how the
        /// device is connected to the host.
        /// </remarks>
        IDaisyChainable IMemoryContext.DaisyChainElement
        {
            get { return this; }
        }

        /// <summary>
        /// Gets a service provider for operation level switching.
        /// </summary>
        /// <remarks>
        /// Not all environments provide this service. Null designates an unavailable service.
        /// </remarks>
        public IProvidesOperatingLevel OperatingLevel
        {
            get
            {
                IEnvironment environment = Environment;
                return environment == null ? null : environment.Services.Get<IProvidesOperatingLevel>();
            }
        }

        #endregion // Public Properties

        /// <summary>
        /// Gets the trace source to be used for the instance.
        /// </summary>
        public sealed override SeverityTraceSource Trace
        {
            get
            {
                return LiveStageBoxDriver.StageBoxTrace;
            }
        }

        /// <summary>
        /// Gets the communications protocol to use for I/O.
        /// </summary>
        public override CommunicationsProtocol CommunicationsProtocol
        {
            get
            {
                return MadiCommunicationsProtocol.Instance;
            }
        }

        /// <summary>
        /// Gets the name of the bulk IO sub Host.
        /// </summary>
        protected override string BulkIOName
        {
            get
            {
                // The bulk IO sub host is always the audio sub host.
                return subHostNames[SubHostKind.Audio];
            }
        }

        /// <summary>
        /// Disposes of resources used by the instance.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The router card is disposed of only on explicit disposal. The finally block
                    // still runs base disposal if this throws.
                    RouterCard041.Dispose();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Indicates whether a word address is related to the instance.
        /// </summary>
        bool IControllableDevice.OperatesInMemoryLocation(uint wordAdress)
        {
            // This uses a half-open range: with offset 0 and size 1024, words 0 to 1023 belong to
            // this box and word 1024 does not.
            return wordAdress >= this.BlockOffset
                   && wordAdress < this.BlockOffset + this.BlockSize;
        }

        /// <summary>
        /// Handles changes of the device's environment.
        /// </summary>
        /// <remarks>
        /// Updates the I/O Net host the router card's name in memory is bound to.
        /// </remarks>
        protected override void HandleEnvironmentChanged()
        {
            base.HandleEnvironmentChanged();

            Trace.TraceEvent(
                TraceEventType.Start,
                0,
                "HandleEnvironmentChanged \"{0}\"",
                this);

            try
            {
                Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "HandleEnvironmentChanged \"{0}\" updating I/O Net Host",
                    this);

                // Update the I/O Net names:
                Host host = NetHost;

                NameStringInMemory nameInMem = RouterCard041.NameInMemory;

                // The name binding is updated only when the card exposes a name in memory. A null
                // NetHost clears the bound object, but an earlier fallback is left in place.
                if (nameInMem != null)
                {
                    nameInMem.NameableObject = host;
                    if (host != null)
                    {
                        // When the bound host has no name, the memory name falls back to this
                        // device's default name.
                        nameInMem.Fallback = GetFallbackName;
                    }
                }
            }
            finally
            {
                Trace.TraceEvent(
                    TraceEventType.Stop,
                    0,
                    "HandleEnvironmentChanged \"{0}\"",
                    this);
            }
        }

        /// <summary>
        /// Create the SubHost for I/O that is delegated through the bulk IO service.
        /// </summary>
        /// <param name="netHost">Host to add the sub Host to.</param>
        /// <returns>The sub Host.</returns>
        protected SubHost BuildBulkIOSubHost(Host netHost)
        {
            // The bulk IO sub host always uses sub host number 1, matching SubHostKind.Audio. The
            // GPIO and MIDI sub hosts use 2 and 3.
            return this.BulkIOSubHost = new SubHost(netHost, 1, this.BulkIOName);
        }

        /// <summary>
        /// Builds and registers the child &amp; function block IO that is directly
        /// related to the stage box.
        /// </summary>
        /// <remarks>
        /// Boards for GPIO and MIDI IO will be built and registered for I/O.
        /// </remarks>
        /// <param name="netHost">Host to add the sub Host to.</param>
        protected override void BuildAndRegisterIO(Host netHost)
        {
            base.BuildAndRegisterIO(netHost);
            BuildAndRegisterGpioIO(netHost);
            BuildAndRegisterMidiIO(netHost);
        }

        /// <summary>
        /// Builds and registers a board for GPIO I/O.
        /// </summary>
        /// <param name="netHost">Host the sub Host is part of.</param>
        private void BuildAndRegisterGpioIO(Host netHost)
        {
            SubHost gpioSubHost = new SubHost(netHost, 2, LiveStageBoxDriver.subHostNames[LiveStageBoxDriver.SubHostKind.Gpio]);
            GpiIODriver gpioIO = this.RouterCard041.BuildGpiIO(gpioSubHost, this.Environment);
            base.AttachIO(gpioIO.DeviceIOCollection, true);
            gpioIO.RegisterRoutableIO(this.Environment);
        }

        /// <summary>
        /// Builds and registers a board for MIDI I/O.
        /// </summary>
        /// <param name="netHost">Host the sub Host is part of.</param>
        private void BuildAndRegisterMidiIO(Host netHost)
        {
            SubHost midiSubHost = new SubHost(netHost, 3, LiveStageBoxDriver.subHostNames[LiveStageBoxDriver.SubHostKind.Midi]);
            // This requires the environment to provide IHasMidiControllers and the device to have
            // a host. The controller is looked up per MADI host, not per stage box.
            MidiController controller = this.Environment.Services.Get<IHasMidiControllers>().GetMidiController(this.Host.Id);
            // The chain index tells boxes that share one host's MIDI controller apart.
            MidiIODriver midiIO = this.RouterCard041.BuildMidiIO(midiSubHost, this.Environment, controller, (int)this.IndexOnHost);
            base.AttachIO(midiIO.DeviceIOCollection, true);
            midiIO.RegisterRoutableIO(this.Environment);
        }

        /// <summary>
        /// Handles memory changes for the router card.
        /// </summary>
        /// <param name="memoryWindow">The changed memory window.</param>
        public bool HandleMemoryChanged(MemoryWindow memoryWindow)
        {
            // The subtraction is unsigned, so a start address below BlockOffset wraps to a very
            // large value and fails the range check below, just like an address past the block's
            // end.
            uint absAdress = memoryWindow.StartAddress - this.BlockOffset;
            // Only the window's start address is checked. Each stage box owns exactly BlockSize
            // words from BlockOffset, so a start of 1024 or more is rejected.
            if(absAdress >= this.BlockSize)
            {
                throw new ArgumentException("Memory window is not within range of this stage box", "memoryWindow");
            }

            // The router card's activity is captured before it processes the window, so that an
            // inactive-to-active change caused by this window can be detected afterwards.
            bool wasActive = this.RouterCard041.IsActive;
            if(!this.RouterCard041.HandleMemoryChanged(memoryWindow, absAdress))
            {
                return false;
            }

            // WasAutoDetected is only ever set to true here, on the change from inactive to
            // active. It is never cleared here, so a later deactivation leaves it set.
            if(!wasActive && this.RouterCard041.IsActive)
            {
                this.WasAutoDetected = true;
            }

            return true;
        }

        /// <summary>
        /// Applies new device settings.
        /// </summary>
        public override bool ApplySettings(int settingsIndex, object settings)
        {
            // IO settings are tried first and end the call when the router card accepts them. Base
            // settings are then skipped for that index.
            if (RouterCard041.TryApplyIOSettings(settingsIndex, settings))
            {
                return true;
            }

            // Whatever this returns, the same settings are still passed on to the base driver
            // below, whose result alone decides the return value.
            RouterCard041.TryApplySettings(settingsIndex, settings);

            if (!base.ApplySettings(settingsIndex, settings))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the firmware versions of the router card and the hosted I/O cards.
        /// </summary>
        /// <returns>True if the versions could be read, false otherwise.</returns>
        public override bool GetFirmwareVersions(out VersionData[] versionDatas)
        {
            IHostsDevices host = this.Host;
            if (host == null)
            {
                versionDatas = null;
                return false;
            }
            IEnvironment env = this.Environment;
            if (env == null)
            {
                versionDatas = null;
                return false;
            }
            IBuildsFirmwareVersionData builder = env.Services.Get<IBuildsFirmwareVersionData>();

            int hostId = host.Id;
            // For example, host id 0 gives the prefix "(MADI 1)", because the id is zero-based and
            // the label is one-based.
            string name = "(MADI " + (hostId + 1) + ") " + this.Classification.Name;
            // The router card's entry always comes first. The I/O card entries follow in the order
            // of their slots.
            List<VersionData> versions = new List<VersionData>(3)
                                             {
                                                 builder.Get041VersionData(
                                                     new VersionedComponentInfo(
                                                         name,
                                                         this.RouterCard041.FirmwareVersion,
                                                         hostId,
                                                         this.IndexOnHost))
                                             };


            // The I/O card versions are produced lazily, so an unsupported card variant throws
            // here, while the array is built, and no versions are returned.
            versions.AddRange(GetIOCardVersionData(builder, name));

            versionDatas = versions.ToArray();

            Trace.TraceEvent(
                TraceEventType.Information, 0, "Read firmware versions {0}",
                versionDatas.Select(v => string.Format("{0}: {1}", v.Name, v.CurrentVersion)).AsString(false));

            return true;
        }

        /// <summary>
        /// Enumerates all cards and creates version data for them.
        /// </summary>
        /// <param name="builder">Builds the version data.</param>
        /// <param name="name">The static part of the id.</param>
        /// <returns>An enumeration of the version data.</returns>
        private IEnumerable<VersionData> GetIOCardVersionData(IBuildsFirmwareVersionData builder, string name)
        {
            IHostsDevices host = this.Host;
            if (host == null)
            {
                yield break;
            }
            int hostId = host.Id;

            CardDriver[] cards = this.RouterCard041.HostedIOCards;

            for (int i = 0; i < cards.Length; i++)
            {
                CardDriver card = cards[i];
                // Empty slots are skipped, but the slot index i is still passed to the builder, so
                // each version stays tied to its physical slot.
                if (card == null)
                {
                    continue;
                }
                VersionedComponentInfo id = new VersionedComponentInfo(
                    name,
                    card.FirmwareVersion,
                    hostId,
                    this.IndexOnHost);
                switch (card.IOCardConfiguration.Variant)
                {
                    case PRIRORA.IOCard.Variant.MADI023:
                        {
                            yield return
                                builder.Get023VersionData(
                                    id,
                                    i);
                            break;
                        }

                    case PRIRORA.IOCard.Variant.MADI053:
                        {
                            yield return
                                builder.Get053VersionData(
                                    id,
                                    i);
                            break;
                        }

                    // Only the MADI023 and MADI053 variants are supported. Any other hosted card
                    // aborts the whole enumeration.
                    default:
                        throw new NotSupportedException("I/O card variant " + card.IOCardConfiguration.Variant);
                }
            }
        }

        /// <summary>
        /// Refreshes whether the device is online.
        /// </summary>
        /// <remarks>
        /// Called whenever a memory change occured that might affect the online state.
        /// </remarks>
        protected sealed override void RefreshIsOnline()
        {
            // The checks run from the cheapest to the most expensive. The host state comes first,
            // then the card's active flag, and only then a full read of the block.
            if (!this.HostIsOnline)
            {
                this.IsOnline = false;
                
                Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "{0} RefreshIsOnline: offline because host is offline",
                    this);
                return;
            }

            if (!this.RouterCard041.IsActive)
            {
                this.IsOnline = false;

                Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "{0} RefreshIsOnline: offline because router card is offline",
                    this);
                return;
            }

            // The whole 1024-word block is read so that the router card can confirm its
            // configuration is still present in memory.
            uint[] imValues = this.ReaderWriter.GetStampedWords(this.BlockOffset, this.BlockSize);
            if (!this.RouterCard041.ConfirmIsInMemory(imValues))
            {
                this.IsOnline = false;

                Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "{0} RefreshIsOnline: offline because detected router card configuration is invalid",
                    this);

                return;
            }

            // Our device is online, we can communicate with it.
            this.IsOnline = true;

            // This is reached only after all three checks have passed.
            Trace.TraceEvent(
                    TraceEventType.Information,
                    0,
                    "{0} RefreshIsOnline: device is online",
                    this);
        }

        /// <summary>
        /// Handles changedent of the card' Signal flows.
        /// </summary>
        private void HandleRouterCardSignalFlowsChanged(object sender, EventArgs e)
        {
            this.SignalFlows = this.RouterCard041.SignalFlows;
        }

        /// <summary>
        /// Handles changedent of the router card's IsActive flag.
        /// </summary>
        private void HandleRouterCardIsActiveChanged(object sender, EventArgs e)
        {
            this.RefreshIsOnline();
        }

        /// <summary>
        /// Handles changedent of the Router card's firmware version data.
        /// </summary>
        private void HandleRouterCardFirmwareVersionsChanged(object sender, EventArgs e)
        {
            OnFirmwareVersionsChanged();
        }

        /// <summary>
        /// Gets the default name as fallback name.
        /// </summary>
        private string GetFallbackName()
        {
            return DefaultName;
        }
    }
}
