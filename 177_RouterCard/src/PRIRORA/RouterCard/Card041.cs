/*
 * Models a router card inside a host. It reads the card's identity (rack id, rack type, firmware
 * version and rack name) from the host's control memory, and it derives from a header ID which
 * control packet flows the card supports. The constructor stores the host first, reads the header,
 * and only then builds the hosted I/O card drivers. Later, activity and presence changes on this
 * card are pushed down to each hosted driver, and version changes from those drivers come back up
 * as one FirmwareVersionsChanged event. HandleMemoryChanged re-validates the header on each memory
 * change and hands propagation to MemoryUpdatedHandler. The GPI and MIDI sub-drivers can each be
 * built only once.
 */
#pragma warning disable 1591
#pragma warning disable 0414

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using RouterCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IOCard;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
#pragma warning restore 169
#pragma warning restore 0067
#pragma warning restore 0108
#pragma warning disable 0436

namespace PRIRORA.RouterCard
{
    /// <summary>
    /// A card that can be carried in a host
    /// </summary>
    public sealed class Card041 : PRIRORA.IODevice.Card
        , PRIRORA.IODevice.Memory.BlockOfMemory.IContext
        , PRIRORA.IOCard.IHostsIOCards
        , PRIRORA.IODevice.IHasFirmware
    {
        /// <summary>
        /// Control memory block length in bytes
        /// </summary>
        public const uint ControlMemoryBlockLength = 1024;

        /// <summary>
        /// The number of global purpose interface instances
        /// </summary>
        public const int NumGpiPorts = 1;

        /// <summary>
        /// The number of independent GPI inputs
        /// </summary>
        public const int NumGpiInputs = 6;

        /// <summary>
        /// The number of independent GPI outputs
        /// </summary>
        public const int NumGpiOutputs = 5;

        /// <summary>
        /// The maximum length of a device name
        /// </summary>
        public const int IONameLength = 10;

        /// <summary>
        /// The maximum length of a rack name
        /// </summary>
        public const int RackNameLength = 10;


        /// <summary>
        /// Header ID that ExtractSignalFlows maps to both Transmit and Receive, which in turn makes
        /// CanWriteToMemory true.
        /// </summary>
        private const ushort IngressEgressHeaderId = 0xace9;

        /// <summary>
        /// Header ID mapped to Transmit only; with it CanWriteToMemory is false and MemoryWriter
        /// returns null.
        /// </summary>
        private const ushort EgressHeaderId = 0xacea;

        /// <summary>
        /// Use mask on status word to compute PSU status
        /// </summary>
        public const ushort IOCardPsuStatusMask = 0xC000; 
        public const StringWriteStyles NameWriteStyle = StringWriteStyles.UntilTerminatorOrFullLength; 
        /// <summary>
        /// Source of the hosted I/O card configurations and of the memory detection used by
        /// ConfirmIsInMemory.
        /// </summary>
        private readonly Configuration configuration;
        ///<summary>
        /// Container routerCardHost
        ///</summary>
        private readonly IHostsRouterCard routerCardHost;
        /// <summary>
        /// Backing fields for RackId, RackType and SignalFlows; their setters raise change events
        /// only when the stored value actually differs.
        /// </summary>
        int rackId;
        int rackType;
        PRIRORA.SolraLor.SignalFlows signalFlows;
        ///<summary>
        /// Container hostedIOCards
        ///</summary>
        private readonly PRIRORA.IOCard.CardDriver[] hostedIOCards;
        /// <summary>
        /// Set in the constructor from host memory when a header is detected; hosted cards keep
        /// their own versions on each CardDriver.
        /// </summary>
        int firmwareVersion;
        /// <summary>
        /// Rack name held in control memory; its ValueUpdated event keeps Name in step with it.
        /// </summary>
        PRIRORA.IODevice.Memory.NameStringInMemory nameInMemory;
        /// <summary>
        /// Set by BuildAnalogueIO; each call replaces the previous instance.
        /// </summary>
        PRIRORA.IOCard.AnalogueIO analogueIO;
        ///<summary>
        /// Container gpiIODriver
        ///</summary>
        private GpiIODriver gpiIODriver;
        /// <summary>
        /// Set once by BuildMidiIO, which throws on a second call.
        /// </summary>
        private PRIRORA.RouterCard.Midi.MidiIODriver midiIODriver;
        ///<summary>
        /// Container attentionClearAll
        ///</summary>
        private PRIRORA.IOCard.AttentionClearAll attentionClearAll;
        ///<summary>
        /// Backing field for event RackTypeChanged
        ///</summary>
        private EventHandler rackTypeChanged;

        ///<summary>
        /// Backing field for event RackIdChanged
        ///</summary>
        private EventHandler rackIdChanged;

        ///<summary>
        /// Backing field for event SignalFlowsChanged
        ///</summary>
        private EventHandler signalFlowsChanged;

        ///<summary>
        /// Backing field for event FirmwareVersionsChanged
        ///</summary>
        private EventHandler firmwareVersionsChanged;

        /// <summary>
        /// Build a Card 041 object
        /// </summary>
        /// <param name="routerCardHost">The host of this card</param>
        /// <param name="configuration">Card configuration specification</param>
        /// <param name="indexInHost">
        /// Zero-based numeric index of this card position within the host
        /// </param>
        public Card041(IHostsRouterCard routerCardHost, Configuration configuration, int indexInHost = 0)
        {
            // The host must be stored first, because Trace, MemoryReader and the header read below
            // all go through it.
            this.routerCardHost = routerCardHost;
            this.configuration = configuration;
            GlobalIndex = indexInHost;
            
            // Start as Transmit|Receive so writes are allowed even if no header is detected below.
            // The setter fires here, but no subscriber can be attached yet, so only the trace line
            // is produced.
            SignalFlows = SignalFlows.Transmit | SignalFlows.Receive;

            // The header at address 0 decides whether the card is present and which flows it has.
            // A zero or unrecognised ID leaves SignalFlows at Transmit|Receive and RackId,
            // RackType and FirmwareVersion at 0.
            var controlMemoryHeader = HostRouterCard.ReaderWriter.ReadId(0);
            // On success this also sets IsActive. If that runs HandleIsActiveChanged,
            // hostedIOCards is still null at this point, and the null check there covers it.
            if (TryDetectSignalFlows(controlMemoryHeader))
            {
                RackId = MemoryReader.ReadMemory(1u);
                RackType = MemoryReader.ReadMemory(0u);
                FirmwareVersion = MemoryReader.ReadMemory(8u);
            }

            // ToArray runs the lazy Select now, so every CardDriver is created, subscribed and
            // given its active state and firmware version before the constructor continues. The
            // array then stays fixed for the card's lifetime.
            hostedIOCards = BuildHostedIOCards().ToArray();

            // The rack name occupies RackNameLength units starting at control memory address 20.
            NameInMemory =
                new PRIRORA.IODevice.Memory.NameStringInMemory(this, 20u, RackNameLength)
                {
                    WriteStyle = PRIRORA.IODevice.StringWriteStyles.UntilTerminatorOrFullLength
                };
            // Subscribe before the initial read so that any later update reaches Name.
            NameInMemory.ValueUpdated += HandleNameInMemoryUpdated;

            // The handler only reacts to later updates, so the starting value is copied here.
            Name = NameInMemory.Value;

            AttentionClearAll =
                new PRIRORA.IOCard.AttentionClearAll(Trace);

            // Called once during construction, after AttentionClearAll has been given the host's
            // trace source.
            AttentionClearAll.BuildNetParameter();
        }//Constructor
        
        
        /// The configuration holding this card
        public Configuration Configuration { get { return configuration; } }//Configuration

        /// <summary>
        /// Number encoded on the rotary knob on the card's fascia
        /// </summary>
        public int RackId {
            get { return rackId; }
            internal set 
            {
                // Equal values are ignored: writing 3 over an existing 3 raises no RackIdChanged.
                if (rackId != value) {
                    rackId = value;
                    OnRackIdChanged();
                } //End if different
            }
        }//RackId

        /// <summary>
        /// Read from address 0 in the constructor; raises RackTypeChanged only when the value
        /// changes.
        /// </summary>
        public int RackType {
            get { return rackType; }
            internal set 
            {
                if (rackType != value) {
                    rackType = value;
                    OnRackTypeChanged();
                } //End if different
            }
        }//RackType

        /// <summary>
        /// Flow of ingress and/or egress control network packets between driver and host
        /// </summary>
        public PRIRORA.SolraLor.SignalFlows SignalFlows {
            get { return signalFlows; }
            internal set 
            {
                if (signalFlows != value) {
                    signalFlows = value;
                    // The change is traced before subscribers are notified, so the log shows the
                    // new value even if a handler throws.
                    Trace.TraceEvent(TraceEventType.Information, 0, "{0}.SignalFlows: changed to: {1}", this, signalFlows);
                    OnSignalFlowsChanged();
                } //End if different
            }
        }//SignalFlows

        ///<summary>
        /// Container HostRouterCard
        ///</summary>
        private IHostsRouterCard HostRouterCard { get { return routerCardHost; } }

        /// <summary>
        /// The name of this card
        /// </summary>
        public PRIRORA.IODevice.Memory.NameStringInMemory NameInMemory {
            get { return nameInMemory; }
            private set 
            {
                nameInMemory = value;
            }
        }//NameInMemory

        /// <summary>
        /// Version number of firmware loaded in this module
        /// </summary>
        public int FirmwareVersion {
            get { return firmwareVersion; }
            internal set 
            {
                if (firmwareVersion != value) {
                    firmwareVersion = value;
                    OnFirmwareVersionsChanged();
                } //End if different
            }
        }//FirmwareVersion

        internal PRIRORA.IOCard.AnalogueIO AnalogueIO { get { return analogueIO; } private set { analogueIO = value; } }//AnalogueIO

        internal GpiIODriver GpiIODriver { get { return gpiIODriver; } private set { gpiIODriver = value; } }//GpiIODriver

        public PRIRORA.RouterCard.Midi.MidiIODriver MidiIODriver { get { return midiIODriver; } private set { midiIODriver = value; } }//MidiIODriver

        /// <summary>
        /// Tracing goes to the host's source, so it works only after routerCardHost has been
        /// assigned.
        /// </summary>
        public override SeverityTraceSource Trace { get { return HostRouterCard.Trace; } }

        public PRIRORA.IOCard.CardDriver[] HostedIOCards { get { return hostedIOCards; } }
        /// <summary>
        /// Container of operational level
        /// </summary>
        PRIRORA.IODevice.IProvidesOperatingLevel PRIRORA.IOCard.IHostsIOCards.OperatingLevel { get { return HostRouterCard.OperatingLevel; } }

        /// <summary>
        /// Is it possible to transfer data to the kernel memory
        /// </summary>
        public bool CanWriteToMemory { get { return (SignalFlows.HasFlag(PRIRORA.SolraLor.SignalFlows.Receive)); } }//CanWriteToMemory

        /// <summary>
        /// Reads are always available, whatever SignalFlows holds, unlike MemoryWriter.
        /// </summary>
        public PRIRORA.IODevice.Memory.IReadsMemory MemoryReader { get { return HostRouterCard.ReaderWriter; } }

        /// <summary>
        /// Null unless SignalFlows includes Receive, for example after the egress-only header, so
        /// callers must check it before writing.
        /// </summary>
        public PRIRORA.IODevice.Memory.IWritesMemory MemoryWriter { get { return CanWriteToMemory ? HostRouterCard.ReaderWriter : null; } }

        public PRIRORA.IOCard.AttentionClearAll AttentionClearAll { get { return attentionClearAll; } private set { attentionClearAll = value; } }//AttentionClearAll
        /// <summary>
        /// Extract the signal flows state from the control memory header ID
        /// </summary>
        /// <param name="headerId"></param>
        public static PRIRORA.SolraLor.SignalFlows ExtractSignalFlows(ushort headerId)
        {
            // Only the two known header IDs map to flows. Any other value, including 0, gives
            // None, which callers treat as not detected.
            switch (headerId)
            {
                case IngressEgressHeaderId:
                    return PRIRORA.SolraLor.SignalFlows.Transmit | PRIRORA.SolraLor.SignalFlows.Receive;
                case EgressHeaderId:
                    return PRIRORA.SolraLor.SignalFlows.Transmit;
                default:
                    return PRIRORA.SolraLor.SignalFlows.None;
            }//switch
        }//ExtractSignalFlows

        private IEnumerable<PRIRORA.IOCard.CardDriver> BuildHostedIOCards()
        {
            // This array is indexed by hosted card index, so at most two configurations can be
            // built. A third would throw IndexOutOfRangeException when the sequence is
            // materialised.
            var firmwareVersionLocations = new[]
            {
                CardControlMemoryAddresses.Fitted1IOCardFirmwareVersionLocation,
                CardControlMemoryAddresses.Fitted2IOCardFirmwareVersionLocation
            };

            // The Select position serves both as the driver's index and as the selector of its
            // firmware version location.
            return configuration.IOCardConfigurations.Select((cardConfiguration, cardIndex) =>
              { var card = new PRIRORA.IOCard.CardDriver(this, (ushort)cardIndex, (ushort)firmwareVersionLocations[cardIndex], cardConfiguration);
                // These subscriptions keep each driver's active state, and this card's
                // FirmwareVersionsChanged, in step with later changes.
                card.IsFittedChanged += HandleCardIsFittedChanged;
                card.FirmwareVersionChanged += HandleCardFirmwareVersionChanged;
                // Initial state is set here because the handlers only react to changes made after
                // subscription.
                UpdateCardIsActive (card);
                UpdateCardFirmwareVersion (card);
                  return card;
              });
        }

        /// <summary>
        /// Sets SignalFlows and marks the card active only when the header maps to flows. On false
        /// nothing is changed, so a card that is already active stays active.
        /// </summary>
        internal bool TryDetectSignalFlows(ushort headerId) {

            // A zero header means no card header is present.
            if (headerId == 0)
            {
                return false;
            }//End if not detected in DSP

            var signalFlows = ExtractSignalFlows(headerId);
            if (signalFlows == PRIRORA.SolraLor.SignalFlows.None)
            {
                return false;
            }//End failed to detect signal flows

            // Flows are assigned before IsActive so that anything reacting to activation already
            // sees the new flows.
            SignalFlows = signalFlows;

            IsActive = true;

            return true;
        }

        public PRIRORA.IOCard.AnalogueIO BuildAnalogueIO(
            System.Collections.Generic.IEnumerator<PRIRORA.IODevice.DeviceIO> adcDomains,
            System.Collections.Generic.IEnumerator<PRIRORA.IODevice.DeviceIO> dacDomains
        )
        {
            // Stores the result in AnalogueIO, replacing any earlier instance, and passes both
            // enumerators on unchanged.
            return AnalogueIO = new PRIRORA.IOCard.AnalogueIO(this, adcDomains, dacDomains);
        }//AnalogueIO

        public PRIRORA.IOCard.RensaviaIO BuildRensaviaIO(
            System.Collections.Generic.IEnumerator<PRIRORA.IODevice.DeviceIO> rensaviaInputDomains,
            System.Collections.Generic.IEnumerator<PRIRORA.IODevice.DeviceIO> rensaviaOutputDomains
        )
        {
            // Unlike AnalogueIO, the result is not kept on this card, so each call creates an
            // independent instance.
            return new PRIRORA.IOCard.RensaviaIO(this, rensaviaInputDomains, rensaviaOutputDomains);
        }//RensaviaIO

        public GpiIODriver BuildGpiIO(
            PRIRORA.SolraLor.Domains.SubHost gpiSubHost,
            PRIRORA.IODevice.IEnvironment environment
        )
        {
            // One-shot builder: a second call throws instead of replacing the existing driver.
            if (GpiIODriver != null)
            {
                throw new System.InvalidOperationException("GPI I/O driver has already been built");
            }

            return GpiIODriver =
                new GpiIODriver(
                    this,
                    gpiSubHost,
                    environment
                );
        }

        public PRIRORA.RouterCard.Midi.MidiIODriver BuildMidiIO(
            PRIRORA.SolraLor.Domains.SubHost midiSubHost,
            PRIRORA.IODevice.IEnvironment environment,
            PRIRORA.TalbeVik.IO.MidiController midiController,
            int daisyChainIndex
        )
        {
            // One-shot like BuildGpiIO, but this driver is given the controller, sub-host,
            // environment, host trace and daisyChainIndex rather than this card.
            if (MidiIODriver != null)
            {
                throw new System.InvalidOperationException("MIDI I/O driver has already been built");
            }

            return MidiIODriver =
                new PRIRORA.RouterCard.Midi.MidiIODriver(
                    midiController,
                    midiSubHost,
                    environment,
                    Trace,
                    daisyChainIndex
                );
        }

        private ushort GetCardFirmwareId(int cardIndex)
        {
            // Index 0 or 1 selects its Fitted*IOCardLocation address, and any other index throws
            // ArgumentOutOfRangeException before memory is read.
            var fittedIOCardLocation = 
                cardIndex == 0 
                    ? CardControlMemoryAddresses.Fitted1IOCardLocation
                    : cardIndex == 1 
                        ? CardControlMemoryAddresses.Fitted2IOCardLocation 
                        : throw new ArgumentOutOfRangeException(nameof(cardIndex));
            
            var firmwareVersion = HostRouterCard.ReaderWriter.ReadMemory((uint)fittedIOCardLocation);
            Trace.TraceEvent(
                TraceEventType.Verbose, 
                0, 
                "GetCardFirmwareId({0}) read firmware version {1}",
                cardIndex,
                firmwareVersion
            );

            return firmwareVersion;
        }

        private bool CardIsFitted(int cardIndex)
        {
            // Presence is read from memory only on a console or a pretend console; anywhere else
            // every hosted card reports as fitted without a memory read.
            if (!PRIRORA.UtilsLib.ProcessUtil.IsOnAConsole && !PRIRORA.UtilsLib.ProcessUtil.PretendOnAConsole)
            {
                return true;
            }//End if not running on a console or fake console

            var isFittedLocation = 
                cardIndex == 0 
                    ? CardControlMemoryAddresses.Fitted1IOCardPresenceLocation 
                    : cardIndex == 1 
                        ? CardControlMemoryAddresses.Fitted2IOCardPresenceLocation
                        : throw new ArgumentOutOfRangeException(nameof(cardIndex)) ;
                        
            // Any non-zero value at the presence address counts as fitted.
            var isFitted = HostRouterCard.ReaderWriter.ReadMemory((uint)isFittedLocation) != 0;
            
            Trace.TraceEvent(
                TraceEventType.Verbose, 
                0, 
                "CardIsFitted({0}) read I/O card status {1}",
                cardIndex,
                isFitted
            );

            return isFitted;
        }

        PRIRORA.IODevice.Memory.NameStringInMemory[] PRIRORA.IOCard.IHostsIOCards.MakeAdcNames(PRIRORA.IOCard.CardDriver card, System.Collections.Generic.IEnumerable<PRIRORA.SolraLor.Domains.Io> ios)
        {
            // Each hosted card's names sit 160 addresses apart (16 × 10). Card 0's ADC names start
            // at 190 and card 1's at 350.
            var addressOffset = card.GlobalIndex * 16 * 10;
            return MakeNames(ios, (CardControlMemoryAddresses)(190 + addressOffset));
        }

        PRIRORA.IODevice.Memory.NameStringInMemory[] PRIRORA.IOCard.IHostsIOCards.MakeDacNames(PRIRORA.IOCard.CardDriver card, System.Collections.Generic.IEnumerable<PRIRORA.SolraLor.Domains.Io> ios)
        {
            // Same 160-address stride as the ADC names, with a different base: card 0's DAC names
            // start at 510 and card 1's at 670.
            var addressOffset = card.GlobalIndex * 16 * 10;
            return MakeNames(ios, (CardControlMemoryAddresses)(510 + addressOffset));
        }

        private PRIRORA.IODevice.Memory.NameStringInMemory[] MakeNames(System.Collections.Generic.IEnumerable<PRIRORA.SolraLor.Domains.Io> ios, CardControlMemoryAddresses topAddress)
        {
            // Names are laid out back to back, IONameLength apart. For example, the io at index 3
            // under top address 190 starts at 190 + 10 × 3 = 220. Each name is tied to its io and
            // falls back to io.DefaultName.
            return ios.Select((io, ioIndex) =>
            {
              var name = 
                  new PRIRORA.IODevice.Memory.NameStringInMemory(this, (uint)((int)topAddress + (IONameLength * ioIndex)), (ushort)IONameLength){ NameableObject = io, 
                      Fallback = () => io.DefaultName,
                      WriteStyle = PRIRORA.IODevice.StringWriteStyles.UntilTerminatorOrFullLength };
              return name;
            }).ToArray();
        }

        /// <summary>
        /// Returns true only when a DSP connection exists, the header is non-zero and validates,
        /// and MemoryUpdatedHandler reports the change as propagated. Any exception is traced and
        /// gives false.
        /// </summary>
        public bool HandleMemoryChanged(PRIRORA.IODevice.Memory.MemoryWindow memoryWindow, uint localAddressOfFirstChange)
        {
            Trace.TraceEvent(TraceEventType.Start, 0, "{0}.HandleMemoryChanged({1}, @{2})", this, memoryWindow, localAddressOfFirstChange);
            try
            {
                // Without a DSP connection the change is ignored and IsActive is left as it is.
                if (!PRIRORA.UtilsLib.ProcessUtil.ConnectToDsp)
                {
                    return false;
                }//End if not connected to DSP

                var headerId = memoryWindow.GetCurrent().GetHeaderId();
                switch (headerId)
                {
                    // A zero header takes the card offline.
                    case 0:
                    {
                        Trace.TraceEvent(TraceEventType.Information, 0, "{0}.HandleMemoryChanged: failed because header is 0", this);
                        IsActive = false;
                        return false;
                    }//End case failed because header is 0

                    default:
                    {
                        // The window is checked against the header ID using 830u; a failed check
                        // also takes the card offline.
                        if (!memoryWindow.ValidateAgainstHeaderId(headerId, 830u))
                        {
                            Trace.TraceEvent(TraceEventType.Information, 0, "{0}.HandleMemoryChanged: header validation failed", this);
                            IsActive = false;
                            return false;
                        }//End if header ID could not be validated
                        break;
                    }//End case default
                }//switch

                // A header that validates but is not one of the two known IDs keeps the previous
                // SignalFlows rather than setting None.
                var updatedSignalFlows = ExtractSignalFlows(headerId);
                if (updatedSignalFlows != PRIRORA.SolraLor.SignalFlows.None)
                {
                    SignalFlows = updatedSignalFlows;
                }//End if header id specified signal flows

                // The first changed address is passed on as a CardControlMemoryAddresses value;
                // MemoryUpdatedHandler decides what is propagated and the result returned.
                var updater = new MemoryUpdatedHandler(this);
                try
                {
                    bool isPropagatedByCard = updater.DisposeGroup(memoryWindow, (CardControlMemoryAddresses)(int)localAddressOfFirstChange);
                    return isPropagatedByCard;
                }
                finally
                {
                    // If DisposeGroup throws, the updater is still disposed and the catch below
                    // reports the change as not propagated.
                    updater.Dispose();
                }
            }//Try
            catch (Exception ex)
            {
                // The message and stack trace are both logged, and the change is reported as not
                // propagated.
                Trace.TraceEvent(TraceEventType.Error, 0, "{0}.HandleMemoryChanged {1}: \"{2}\", {3}", this, memoryWindow, ex.Message, ex.StackTrace);
                return false;
            }//Catch
            finally
            {
                // This Stop event pairs with the Start above on every path, including the early
                // returns and the exception path.
                Trace.TraceEvent(TraceEventType.Stop, 0, "{0}.HandleMemoryChanged({1}, @{2})", this, memoryWindow, localAddressOfFirstChange);
            }//Finally
        }//HandleMemoryChanged

        private void HandleNameInMemoryUpdated(object sender, PRIRORA.SolraLor.Parameters.ParameterValueEventArgs<string> e)
        {
            // Re-reads NameInMemory.Value instead of using the event arguments, so Name always
            // equals what memory holds.
            Name = NameInMemory.Value;
        }

        private void UpdateCardIsActive(PRIRORA.IOCard.CardDriver card) {
            // A hosted card is active only while this card is active and its presence location
            // reads as fitted.
            card.IsActive = IsActive && CardIsFitted(card.GlobalIndex);
        }

        private void UpdateCardFirmwareVersion(PRIRORA.IOCard.CardDriver card) {
            // Pushes the value read from host memory onto the driver.
            card.FirmwareVersion = GetCardFirmwareId(card.GlobalIndex);
        }

        private void HandleCardIsFittedChanged(object sender, System.EventArgs e) {
            // The sender must be the CardDriver that raised the event, since the cast assumes it.
            UpdateCardIsActive((PRIRORA.IOCard.CardDriver)sender);
        }

        private void HandleCardFirmwareVersionChanged(object sender, System.EventArgs e) {
            // A version change on any hosted card is reported as this card's
            // FirmwareVersionsChanged, with this card as sender.
            OnFirmwareVersionsChanged();
        }

        internal bool TryBringOnline(PRIRORA.IODevice.Memory.MemoryWindow memoryWindow)
        {
            // Detection against the whole memory comes first; the header is checked only once the
            // card is found.
            if (!ConfirmIsInMemory(memoryWindow.GetMemory()))
              {
                Trace.TraceEvent(
                    TraceEventType.Information, 
                    0, 
                    "{0} TryBringOnline: failed because router card could not be detected in memory", 
                    this);
                 return false; 
              }//End if not detected in DSP

            var headerId = memoryWindow.GetCurrent().GetHeaderId();
            // On success TryDetectSignalFlows has already set SignalFlows and IsActive.
            if (!TryDetectSignalFlows(headerId)) 
              {
                Trace.TraceEvent(
                    TraceEventType.Information, 
                    0, 
                    "{0} TryBringOnline: failed because header ID is invalid", 
                this);
                 return false; 
              }//End if header ID failed to source signal flows
              
            Trace.TraceEvent(
                TraceEventType.Information, 
                0, 
                "{0} TryBringOnline: came online", 
            this);
            return true;
        }

        /// <summary>
        /// Delegates to Configuration.DetectInMemory, passing the host's trace source.
        /// </summary>
        public bool ConfirmIsInMemory(uint[] zeroAddressedMemory) { return (this.Configuration).DetectInMemory(zeroAddressedMemory, Trace); }//IsInMemory
            

        /// <summary>
        /// Override at your own risk!
        /// </summary>
        protected override void HandleIsFittedChanged()
        {
            // The base runs first, and then presence is refreshed per hosted card. The null check
            // covers calls made before the constructor has built hostedIOCards.
            base.HandleIsFittedChanged();
            var hostedIOCards = HostedIOCards;
            if (hostedIOCards == null)
            {
                return;
            }

            foreach (var card in hostedIOCards)
            {
                // Each hosted card's presence is re-read; if the driver raises IsFittedChanged,
                // HandleCardIsFittedChanged recomputes its active state.
                card.IsFitted = CardIsFitted(card.GlobalIndex);
            }
        }

        /// <summary>
        /// Override at your own risk!
        /// </summary>
        protected override void HandleIsActiveChanged()
        {
            // Base handling runs first. Each hosted card's active state is then recomputed,
            // because it depends on this card's IsActive.
            base.HandleIsActiveChanged();
            var hostedIOCards = HostedIOCards;
            if (hostedIOCards == null)
            {
                return;
            }

            foreach (var card in hostedIOCards)
            {
                UpdateCardIsActive (card);
            }
        }

        protected override void Dispose(bool disposing) 
        {
            try
            {
                if (disposing)
                {
                    // Event fields are cleared first so that no subscriber is notified while the
                    // hosted cards and the name are torn down.
                    rackTypeChanged = null;
                    rackIdChanged = null;
                    signalFlowsChanged = null;
                    firmwareVersionsChanged = null;
                    HostedIOCards.DisposeAll();
                    NameInMemory.Dispose();
                    
                }//End if
            }//Try
            finally
            {
                // Base disposal runs even if disposing a hosted card or the name throws.
                base.Dispose(disposing);
            }//Finally
        }//Dispose

        /// <summary>
        /// Send notifications when value changes
        /// </summary>
        public event EventHandler RackTypeChanged
        {
            add
            {
                // Lock-free subscribe: combine with a snapshot and publish it with
                // CompareExchange. If another thread changed the field in between, retry using the
                // value it returned.
                EventHandler handler = rackTypeChanged;
                EventHandler original;
                do
                {
                    original = handler;
                    EventHandler newHandler = (EventHandler)System.Delegate.Combine(original, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref rackTypeChanged, newHandler, original);
                }//do
                while ((object)handler != (object)original);
            }//add
            remove
            {
                // Same compare-and-swap loop as add, using Delegate.Remove; removing a handler
                // that is not subscribed leaves the list unchanged.
                EventHandler handler = rackTypeChanged;
                EventHandler original;
                do
                {
                    original = handler;
                    EventHandler newHandler = (EventHandler)System.Delegate.Remove(original, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref rackTypeChanged, newHandler, original);
                }//do
                while ((object)handler != (object)original);
            }//remove
        }//RackTypeChanged event

        /// <summary>
        /// Send notifications when value changes
        /// </summary>
        private void OnRackTypeChanged()
        {
            // Local copy so that a concurrent unsubscribe cannot null the field between the check
            // and the call.
            EventHandler handler = rackTypeChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }//End if there are some delegates to handle this event
        }//OnRackTypeChanged

        /// <summary>
        /// Send notifications when value changes
        /// </summary>
        public event EventHandler RackIdChanged
        {
            add
            {
                // Same lock-free compare-and-swap subscribe as RackTypeChanged, applied to
                // rackIdChanged.
                EventHandler handler = rackIdChanged;
                EventHandler original;
                do
                {
                    original = handler;
                    EventHandler newHandler = (EventHandler)System.Delegate.Combine(original, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref rackIdChanged, newHandler, original);
                }//do
                while ((object)handler != (object)original);
            }//add
            remove
            {
                EventHandler handler = rackIdChanged;
                EventHandler original;
                do
                {
                    original = handler;
                    EventHandler newHandler = (EventHandler)System.Delegate.Remove(original, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref rackIdChanged, newHandler, original);
                }//do
                while ((object)handler != (object)original);
            }//remove
        }//RackIdChanged event

        /// <summary>
        /// Send notifications when value changes
        /// </summary>
        private void OnRackIdChanged()
        {
            // Snapshot taken before invoking, for the same race as OnRackTypeChanged.
            EventHandler handler = rackIdChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }//End if there are some delegates to handle this event
        }//OnRackIdChanged

        /// <summary>
        /// Send notifications when value changes
        /// </summary>
        public event EventHandler SignalFlowsChanged
        {
            add
            {
                // Same lock-free compare-and-swap subscribe, applied to signalFlowsChanged.
                EventHandler handler = signalFlowsChanged;
                EventHandler original;
                do
                {
                    original = handler;
                    EventHandler newHandler = (EventHandler)System.Delegate.Combine(original, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref signalFlowsChanged, newHandler, original);
                }//do
                while ((object)handler != (object)original);
            }//add
            remove
            {
                EventHandler handler = signalFlowsChanged;
                EventHandler original;
                do
                {
                    original = handler;
                    EventHandler newHandler = (EventHandler)System.Delegate.Remove(original, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref signalFlowsChanged, newHandler, original);
                }//do
                while ((object)handler != (object)original);
            }//remove
        }//SignalFlowsChanged event

        /// <summary>
        /// Send notifications when value changes
        /// </summary>
        private void OnSignalFlowsChanged()
        {
            // Raised from the SignalFlows setter only after the new value has been stored and
            // traced.
            EventHandler handler = signalFlowsChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }//End if there are some delegates to handle this event
        }//OnSignalFlowsChanged

        /// <summary>
        /// Send notifications when value changes
        /// </summary>
        public event EventHandler FirmwareVersionsChanged
        {
            add
            {
                // Same lock-free compare-and-swap subscribe, applied to firmwareVersionsChanged.
                EventHandler handler = firmwareVersionsChanged;
                EventHandler original;
                do
                {
                    original = handler;
                    EventHandler newHandler = (EventHandler)System.Delegate.Combine(original, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref firmwareVersionsChanged, newHandler, original);
                }//do
                while ((object)handler != (object)original);
            }//add
            remove
            {
                EventHandler handler = firmwareVersionsChanged;
                EventHandler original;
                do
                {
                    original = handler;
                    EventHandler newHandler = (EventHandler)System.Delegate.Remove(original, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref firmwareVersionsChanged, newHandler, original);
                }//do
                while ((object)handler != (object)original);
            }//remove
        }//FirmwareVersionsChanged event

        /// <summary>
        /// Send notifications when value changes
        /// </summary>
        private void OnFirmwareVersionsChanged()
        {
            // Raised both for this card's own FirmwareVersion and for any hosted card's version
            // change.
            EventHandler handler = firmwareVersionsChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }//End if there are some delegates to handle this event
        }//OnFirmwareVersionsChanged
    }//Card041
}//PRIRORA.RouterCard

namespace RouterCard
{
      /// <summary>
      /// The constructor accepts a string and discards it, so the attribute carries no data.
      /// </summary>
      internal class AssemblyInfoAttribute :Attribute
	{
      public AssemblyInfoAttribute(string str){}
  }//AssemblyInfo
}//RouterCard
