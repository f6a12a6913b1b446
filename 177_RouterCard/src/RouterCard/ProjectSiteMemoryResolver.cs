/*
 * Decodes a router card's device-memory image into the card's model, and supplies the card's MIDI
 * and GPI IO builders and drivers. ProjectSiteMemoryResolver walks a memory window word by word
 * and tracks the device offset it has reached. It passes through the rack header, the words of the
 * two hosted I/O cards, then the ADC and DAC name strings, always in that order. A section stops
 * early when the window runs out, and the window and offset are cleared after every call, so each
 * window must come with the device offset of its first word. The two builder subclasses differ
 * only in signal type and streams per area, and the two drivers bind MIDI input and output to a
 * DeviceIO.
 */
using System;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard;
using PRIRORA.Severity;

namespace RouterCard
{
    /// <summary>
    /// Extracts rack details of a router card from its device memory.
    /// </summary>
    sealed class ProjectSiteMemoryResolver : IDisposable
    {
        /// <summary>
        /// Card whose model receives the decoded values; Dispose(true) sets it to null.
        /// </summary>
        private PRIRORA.RouterCard.Card041 _routerCardField;

        /// <summary>
        /// Window being read during ExtractComponent; it is null between calls.
        /// </summary>
        private MemoryWindow _memoryWindowField;

        /// <summary>
        /// Device offset of the next unread word in MemoryWindow. It moves in step with the window
        /// and is reset to previousKeywords after each call.
        /// </summary>
        private AspectLayoutMemoryResolver _currentMemoryOffsetField;

        private bool _isProcessingField;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectSiteMemoryResolver"/> class.
        /// </summary>
        /// <param name="routerCard">the router card</param>
        public ProjectSiteMemoryResolver(PRIRORA.RouterCard.Card041 routerCard)
        {
            this.RouterCard = routerCard; 
        }

        /// <summary>
        /// Gets or sets the router card
        /// </summary>
        public PRIRORA.RouterCard.Card041 RouterCard
        {
            get
            {
                return this._routerCardField;
            }
            set
            {
                this._routerCardField = value;
            }
        }

        /// <summary>
        /// Gets or sets the current memory window
        /// </summary>
        private MemoryWindow MemoryWindow
        {
            get
            {
                return this._memoryWindowField;
            }
            set
            {
                this._memoryWindowField = value;
            }
        }

        private AspectLayoutMemoryResolver CurrentMemoryOffset
        {
            get
            {
                return this._currentMemoryOffsetField;
            }
            set
            {
                this._currentMemoryOffsetField = value;
            }
        }

        /// <summary>
        /// Returns the hosted I/O card at cardIndex, or null when the card hosts fewer cards.
        /// Status words for an absent card are still read and then dropped.
        /// </summary>
        private CardDriver GetHostedCard(int cardIndex)
        {
            
                PRIRORA.IOCard.CardDriver[] hostedIOCards = this.RouterCard.HostedIOCards;
                if ((hostedIOCards.Length <= cardIndex))
                {
                    return null;
                }

                return hostedIOCards[cardIndex];
            
        }

        /// <summary>
        /// Gets or sets a value indicating whether we are extracting a rack
        /// </summary>
        private bool IsProcessing
        {
            get
            {
                return this._isProcessingField;
            }
            set
            {
                this._isProcessingField = value;
            }
        }

        /// <summary>
        /// Extract rack details from the specified memory window into the router card.
        /// </summary>
        /// <param name="memoryWindow">a memory window containing readmemory response bytes following an earlier memory access request to device memory [0000, 0c00).</param>
        /// <param name="memoryOffset">the device memory offset of the first word in the memory window.</param>
        public bool ExtractComponent(MemoryWindow memoryWindow, AspectLayoutMemoryResolver memoryOffset)
        {
            // Returns false only when an inactive card's TestClientAndJoinDirectory rejects the
            // window. Otherwise it returns true, even when the window ran out partway through a
            // section.
            try
            {
                this.CurrentMemoryOffset = memoryOffset;
                this.MemoryWindow = memoryWindow;
                this.IsProcessing = true;
                // An inactive card first checks the window. If the check passes, the array from
                // GetMemory is wrapped in a new window spanning its full length, and parsing
                // restarts at previousKeywords in place of the caller's offset.
                if (!this.RouterCard.IsActive)
                {
                    if (!this.RouterCard.TestClientAndJoinDirectory(this.MemoryWindow))
                    {
                        return false;
                    }

                    uint[] buffer = this.MemoryWindow.GetMemory();
                    this.MemoryWindow = new MemoryWindow(buffer, 0u, (uint)(buffer.Length));
                    this.CurrentMemoryOffset = AspectLayoutMemoryResolver.previousKeywords;
                }

                // Sections run in a fixed order and each resumes from CurrentMemoryOffset. When a
                // section finds the window exhausted, the call ends with true, and later sections
                // wait for a window that covers them.
                if ((this.ExtractRackHeader() == ExtractResult.WindowExhausted))
                {
                    return true;
                }

                // Card 0's words run through nameInstance inclusive. If card 0 is absent, the
                // window is skipped up to idList instead.
                if ((this.ExtractHostedCard(0, AspectLayoutMemoryResolver.nameInstance, AspectLayoutMemoryResolver.idList) == ExtractResult.WindowExhausted))
                {
                    return true;
                }

                // Card 1 is handled the same way, covering offsets up to dataList and skipping to
                // keywordsSet when the card is absent.
                if ((this.ExtractHostedCard(1, AspectLayoutMemoryResolver.dataList, AspectLayoutMemoryResolver.keywordsSet) == ExtractResult.WindowExhausted))
                {
                    return true;
                }

                if ((this.ExtractAdcNames() == ExtractResult.WindowExhausted))
                {
                    return true;
                }

                // The DAC section's result is ignored because nothing follows it.
                this.ExtractDacNames();
                return true;
            }
            finally
            {
                // Runs even when a section throws for an unexpected offset. The next call
                // therefore starts from cleared state and depends only on its own arguments.
                this.IsProcessing = false;
                this.MemoryWindow = null;
                this.CurrentMemoryOffset = AspectLayoutMemoryResolver.previousKeywords;
            }
        }

        /// <summary>
        /// Example: a window starting at offset 10 bypasses the first two loops, reads offsets 10
        /// to 12 in the status loop, skips 13 to 19, then hands the window to the rack name at 20.
        /// </summary>
        private ExtractResult ExtractRackHeader()
        {
            // A window that starts at or beyond 30 holds nothing for the header.
            if (((int)this.CurrentMemoryOffset >= 30))
            {
                return ExtractResult.Continue;
            }

            // Each offset below 5 holds one word: rack type, rack ID, and three words that are
            // stepped over. Any other enum value in this range throws.
            while (((int)this.CurrentMemoryOffset < 5))
            {
                switch (this.CurrentMemoryOffset)
                {
                    case AspectLayoutMemoryResolver.previousKeywords:
                        this.RouterCard.RackType = this.MemoryWindow.GetCurrent().GetWord();
                        break;
                    case AspectLayoutMemoryResolver.urlInstance:
                        this.RouterCard.RackId = this.MemoryWindow.GetCurrent().GetWord();
                        break;
                    case AspectLayoutMemoryResolver.generatorCache:
                    case AspectLayoutMemoryResolver.lastUri:
                    case AspectLayoutMemoryResolver.childSession:
                        break;
                    default:
                        throw new System.ApplicationException("Unexpected memory offset");
                }

                // GetCurrent does not move the window here; Skip(1) passes the word. A short move
                // means the window ended, and the offset is left on this word.
                if ((!this.Skip(1)))
                {
                    return ExtractResult.WindowExhausted;
                }
            }

            // The offsets before 7 map to the two GPI driver words chosen below. ExtractGpiWord
            // advances the offset by one on every non-exhausted path, which keeps this loop
            // moving.
            while (((int)this.CurrentMemoryOffset < 7))
            {
                switch (this.CurrentMemoryOffset)
                {
                    case AspectLayoutMemoryResolver.rootGenerator:
                        if ((this.ExtractGpiWord(gpiDriver => gpiDriver.ListProcess) == ExtractResult.WindowExhausted))
                        {
                            return ExtractResult.WindowExhausted;
                        }

                        break;
                    case AspectLayoutMemoryResolver.currentNode:
                        if ((this.ExtractGpiWord(gpiDriver => gpiDriver.ExtractComponent) == ExtractResult.WindowExhausted))
                        {
                            return ExtractResult.WindowExhausted;
                        }

                        break;
                    default:
                        throw new System.ApplicationException("Unexpected memory offset");
                }
            }

            // Offsets from the current one up to 12 carry status and firmware words for the rack
            // and both hosted cards. An offset with no case here is simply stepped over.
            if (((int)this.CurrentMemoryOffset < 20))
            {
                while (((int)this.CurrentMemoryOffset < 13))
                {
                    switch (this.CurrentMemoryOffset)
                    {
                        case AspectLayoutMemoryResolver.variableToken:
                            // The card return status is only traced, not stored.
                            ushort g = this.MemoryWindow.GetCurrent().GetWord();
                            this.RouterCard.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Got card return status {0}", g);
                            break;
                        case AspectLayoutMemoryResolver.activeCancel:
                            ushort f = this.MemoryWindow.GetCurrent().GetWord();
                            this.RouterCard.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Got rack firmware Id {0}", f);
                            // The rack firmware ID is the one status word stored on the router
                            // card itself.
                            this.RouterCard.FirmwareVersion = f;
                            break;
                        case AspectLayoutMemoryResolver.uriInitialized:
                            ushort h = this.MemoryWindow.GetCurrent().GetWord();
                            this.RouterCard.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Got I/O card 0 status {0}", h);
                            CardDriver d = this.GetHostedCard(0);
                            if ((d != null))
                            {
                                // A non-zero status marks card 0 as fitted and zero marks it as
                                // not fitted.
                                d.IsFitted = (h != 0);
                            }

                            break;
                        case AspectLayoutMemoryResolver.dataEnabled:
                            ushort i = this.MemoryWindow.GetCurrent().GetWord();
                            this.RouterCard.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Got I/O card 0 firmware Id {0}", i);
                            CardDriver j = this.GetHostedCard(0);
                            if ((j != null))
                            {
                                j.FirmwareVersion = i;
                            }

                            break;
                        case AspectLayoutMemoryResolver.syncObjectCache:
                            ushort k = this.MemoryWindow.GetCurrent().GetWord();
                            this.RouterCard.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Got I/O card 1 status {0}", k);
                            CardDriver l = this.GetHostedCard(1);
                            if ((l != null))
                            {
                                l.IsFitted = (k != 0);
                            }

                            break;
                        case AspectLayoutMemoryResolver.messageHandle:
                            ushort m = this.MemoryWindow.GetCurrent().GetWord();
                            this.RouterCard.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Got I/O card 1 firmware Id {0}", m);
                            CardDriver n = this.GetHostedCard(1);
                            if ((n != null))
                            {
                                n.FirmwareVersion = m;
                            }

                            break;
                    }

                    if ((this.Skip(1) == false))
                    {
                        return ExtractResult.WindowExhausted;
                    }
                }

                // Offsets 13 to 19 are passed in one move. For example, from 13 this is Skip(7),
                // which lands on 20.
                if ((this.Skip(20 - (int)this.CurrentMemoryOffset) == false))
                {
                    return ExtractResult.WindowExhausted;
                }
            }

            // From 20 on, the rack name handler reads from the window and returns a count that is
            // added to the offset. For example, a count of 10 read at 20 moves the offset to 30,
            // past the header.
            if (((int)this.CurrentMemoryOffset >= 20))
            {
                ushort o = this.RouterCard.NameInMemory.HandleMemoryChanged(this.MemoryWindow, ((uint)(this.CurrentMemoryOffset)));
                // This check comes before the offset update, so a window that ends at or inside
                // the name leaves the offset unchanged. The finally block resets the offset
                // anyway.
                if ((this.MemoryWindow.Remaining == 0))
                {
                    return ExtractResult.WindowExhausted;
                }

                this.CurrentMemoryOffset = (this.CurrentMemoryOffset + o);
            }

            return ExtractResult.Continue;
        }

        /// <summary>
        /// Feeds one GPI word to the driver word chosen by selectWord. The word is stepped over
        /// when there is no GPI driver or the selector yields null. Both paths move the offset by
        /// exactly one unless the window runs out.
        /// </summary>
        private ExtractResult ExtractGpiWord(Func<GpiIODriver, WordInMemory> selectWord)
        {
            GpiIODriver gpiDriver = this.RouterCard.GpiIODriver;
            if ((gpiDriver != null))
            {
                var word = selectWord(gpiDriver);
                if ((word != null))
                {
                    // HandleMemoryChanged takes the window and the device offset and consumes from
                    // the window. Remaining then shows whether that was the window's last word.
                    word.HandleMemoryChanged(this.MemoryWindow, ((uint)(this.CurrentMemoryOffset)));
                    if ((this.MemoryWindow.Remaining == 0))
                    {
                        return ExtractResult.WindowExhausted;
                    }

                    this.CurrentMemoryOffset += 1;
                    return ExtractResult.Continue;
                }
            }

            if ((this.Skip(1) == false))
            {
                return ExtractResult.WindowExhausted;
            }

            return ExtractResult.Continue;
        }

        /// <summary>
        /// Hands each offset, from the current one through lastMemoryOffset inclusive, to the card
        /// word registered at that offset in WordsInMemory. Offsets with no registered word are
        /// stepped over one word at a time.
        /// </summary>
        private ExtractResult ExtractHostedCard(int cardIndex, AspectLayoutMemoryResolver lastMemoryOffset, AspectLayoutMemoryResolver nextMemoryOffset)
        {
            PRIRORA.IOCard.CardDriver[] hostedIOCards = this.RouterCard.HostedIOCards;
            PRIRORA.IOCard.CardDriver driver = ((hostedIOCards.Length > cardIndex) 
                            ? hostedIOCards[cardIndex] 
                            : null);
            if ((driver == null))
            {
                // With no card at cardIndex, the offset jumps straight to nextMemoryOffset unless
                // it is already there. For example, 3 words short of it, this is Skip(3).
                if (((int)this.CurrentMemoryOffset < (int)nextMemoryOffset) && (this.Skip((int)nextMemoryOffset - (int)this.CurrentMemoryOffset) == false))
                {
                    return ExtractResult.WindowExhausted;
                }

                return ExtractResult.Continue;
            }

            // If the window starts past lastMemoryOffset, nothing is read and the offset is left
            // as it is.
            while ((this.CurrentMemoryOffset <= lastMemoryOffset))
            {
                PRIRORA.IODevice.Memory.WordInMemory word;
                if (driver.WordsInMemory.TryGetValue(((uint)(this.CurrentMemoryOffset)), out word))
                {
                    word.HandleMemoryChanged(this.MemoryWindow, ((uint)(this.CurrentMemoryOffset)));
                }
                else
                {
                    // Move's result is not checked here; the Remaining test below detects the end
                    // of the window.
                    this.MemoryWindow.Move(1);
                }

                if ((this.MemoryWindow.Remaining == 0))
                {
                    return ExtractResult.WindowExhausted;
                }

                // On loop exit the offset is lastMemoryOffset + 1. It does not jump to
                // nextMemoryOffset on this path.
                this.CurrentMemoryOffset = (this.CurrentMemoryOffset + 1);
            }

            return ExtractResult.Continue;
        }

        /// <summary>
        /// ADC names occupy 10-word slots below 510, indexed from 190. Each name handler returns a
        /// size that advances the offset.
        /// </summary>
        private ExtractResult ExtractAdcNames()
        {
            while (((int)this.CurrentMemoryOffset < 510))
            {
                // Integer division maps every offset in a slot to that slot's index. For example,
                // 200 gives (200 - 190) / 10 = 1, and 509 gives 31.
                uint index = ((uint)((int)this.CurrentMemoryOffset - 190) / 10);
                PRIRORA.IODevice.Memory.NameStringInMemory adcName = this.RouterCard.AnalogueIO?.GetAdcName(index);
                // If there is no analogue IO or no name at this index, the rest of the ADC range
                // is skipped in one move. If the window is shorter than that, the offset stays
                // unchanged.
                if ((adcName == null))
                {
                    var skip = (510 - (int)this.CurrentMemoryOffset);
                    if ((this.MemoryWindow.Move(skip) != skip))
                    {
                        return ExtractResult.WindowExhausted;
                    }

                    this.CurrentMemoryOffset += skip;
                    continue;
                }

                ushort nameSize = adcName.HandleMemoryChanged(this.MemoryWindow, ((uint)(this.CurrentMemoryOffset)));
                if ((this.MemoryWindow.Remaining == 0))
                {
                    return ExtractResult.WindowExhausted;
                }

                this.CurrentMemoryOffset += nameSize;
            }

            return ExtractResult.Continue;
        }

        /// <summary>
        /// DAC names follow from 510 up to 830 and are indexed the same way. For example, offset
        /// 530 gives (530 - 510) / 10 = 2.
        /// </summary>
        private ExtractResult ExtractDacNames()
        {
            while (((int)this.CurrentMemoryOffset < 830))
            {
                uint index = ((uint)((int)this.CurrentMemoryOffset - 510) / 10);
                PRIRORA.IODevice.Memory.NameStringInMemory dacName = this.RouterCard.AnalogueIO?.GetDacName(index);
                if ((dacName == null))
                {
                    // Unlike the ADC section, a missing DAC name ends the section at once instead
                    // of skipping the rest of the range.
                    return ExtractResult.WindowExhausted;
                }

                ushort nameSize = dacName.HandleMemoryChanged(this.MemoryWindow, ((uint)(this.CurrentMemoryOffset)));
                if ((this.MemoryWindow.Remaining == 0))
                {
                    return ExtractResult.WindowExhausted;
                }

                this.CurrentMemoryOffset += nameSize;
            }

            return ExtractResult.Continue;
        }

        /// <summary>
        /// Moves the window and the offset forward together. When Move reports fewer words than
        /// requested, the offset stays put and false reports that the window has ended.
        /// </summary>
        private bool Skip(int skip)
        {
            if ((this.MemoryWindow.Move(skip) != skip))
            {
                return false;
            }

            this.CurrentMemoryOffset += skip;
            return true;
        }

        /// <summary>
        /// Finalization calls Dispose(false), which returns without touching any field.
        /// </summary>
        ~ProjectSiteMemoryResolver()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Release all resources used by this <see cref="ProjectSiteMemoryResolver"/>.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Suppressing finalization means the no-op Dispose(false) path is not run after an
            // explicit Dispose.
            System.GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if ((disposing == false))
            {
                return;
            }

            // Dropping both references means the resolver cannot decode again after disposal.
            this.RouterCard = null;
            this.MemoryWindow = null;
        }

        /// <summary>
        /// Continue lets the next section run; WindowExhausted ends ExtractComponent early with
        /// true.
        /// </summary>
        private enum ExtractResult
        {
            Continue = 0, WindowExhausted = 1
        }
    }

    /// <summary>
    /// Builds the MIDI <see cref="PRIRORA.IODevice.DeviceIO"/>s of a card.
    /// </summary>
    sealed class PageTableMemoryResolver : ToolboxStreamMemoryResolver
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PageTableMemoryResolver"/> class.
        /// </summary>
        /// <param name="environment">The environment providing the network services.</param>
        public PageTableMemoryResolver(IEnvironment environment) 
            : base(environment) {}

        /// <summary>
        /// These values feed the base builder: MIDI signals, 1 as the builder's first argument,
        /// uint.MaxValue as SummingCount, and 1 stream per area for every IO style.
        /// </summary>
        public override Signals PrintDeviceAndJoinDirectory { get { return Signals.Midi; } }

        public override ushort ResolveToolbarAndJoinDirectory { get { return 1; } }

        public override uint containerCacheAndlastUri { get { return uint.MaxValue; } }

        protected override int SplitResourceAndJoinDirectory(RoutingAssignerArgs.IoStyle ioStyle)
        {
            return 1;
        }
    }

    /// <summary>
    /// The MIDI input driver of a router card <see cref="DeviceIO"/>.
    /// </summary>
    sealed class DiskStackMemoryResolver : PRIRORA.MidiIO.InputDriverBase
    {
        /// <summary>
        /// The base driver receives this IO's NetIO.Index, cast to int, as its index.
        /// </summary>
        readonly DeviceIO deviceIO;

        /// <summary>
        /// Initializes a new instance of the <see cref="DiskStackMemoryResolver"/> class.
        /// </summary>
        /// <param name="input">The <see cref="DeviceIO"/> to which this is an input driver.</param>
        /// <param name="trace">The card's trace</param>
        public DiskStackMemoryResolver(DeviceIO input, SeverityTraceSource trace)
            : base((int)input.NetIO.Index, trace)
        {
            deviceIO = input;
        }

        /// <summary>
        /// Gets the <see cref="DeviceIO"/> to which this is an input
        /// </summary>
        public DeviceIO ExtractDockingPane { get { return deviceIO; } }
    }

    /// <summary>
    /// Provides the MIDI output driver of a router card <see cref="DeviceIO"/>, which sends through a MIDI controller.
    /// </summary>
    sealed class AssemblySettingsMemoryResolver : PRIRORA.MidiIO.OutputDriverBase
    {
        readonly DeviceIO deviceIO;
        readonly PRIRORA.TalbeVik.IO.MidiController midiController;

        /// <summary>
        /// Stays 0 until internal code sets it; it is passed to the controller with every message.
        /// </summary>
        int daisyChainIndex;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssemblySettingsMemoryResolver"/>.
        /// </summary>
        /// <param name="output">The <see cref="DeviceIO"/> to which this is a driver</param>
        /// <param name="bus">the MIDI controller to send to</param>
        /// <param name="trace">The card's trace</param>
        public AssemblySettingsMemoryResolver(DeviceIO output, PRIRORA.TalbeVik.IO.MidiController bus, SeverityTraceSource trace)
            : base((int)output.NetIO.Index, trace)
        {
            deviceIO = output;
            midiController = bus;
        }

        /// <summary>
        /// Gets the <see cref="DeviceIO"/> to which this is a driver
        /// </summary>
        public DeviceIO ExtractDockingPane { get { return deviceIO; } }

        internal int DaisyChainIndex { get { return daisyChainIndex; } set { daisyChainIndex = value; } }

        protected override void SendMessageToHardware(PRIRORA.NetworkTypes.MidiLib.MidiMessage midiMessage)
        {
            // A null message is dropped silently. A message with a null payload only logs a
            // warning. Otherwise the payload goes to the controller at DaisyChainIndex and is then
            // traced.
            if ((midiMessage == null))
            {
                return;
            }

            var message = midiMessage.Message;
            if ((message == null))
            {
                Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "SendMessageToHardware: empty message");
                return;
            }

            midiController.SendData(message, this.DaisyChainIndex);
            Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "SendMessageToHardware: sent {0}", midiMessage);
        }
    }

    /// <summary>
    /// Builds the GPI <see cref="PRIRORA.IODevice.DeviceIO"/>s of a card.
    /// </summary>
    sealed class DatabaseEventArgsMemoryResolver : ToolboxStreamMemoryResolver
    {
        public DatabaseEventArgsMemoryResolver(IEnvironment environment) : base(environment) { }

        public override Signals PrintDeviceAndJoinDirectory { get { return Signals.Gpi; } }

        public override ushort ResolveToolbarAndJoinDirectory { get { return 1; } }

        public override uint containerCacheAndlastUri { get { return uint.MaxValue; } }

        protected override int SplitResourceAndJoinDirectory(RoutingAssignerArgs.IoStyle ioStyle)
        {
            // GPI areas carry 6 output streams or 5 input streams. An undefined style throws
            // InvalidOperationException, and any other value throws ArgumentOutOfRangeException.
            switch (ioStyle)
            {
                case RoutingAssignerArgs.IoStyle.Undefined:
                    throw new System.InvalidOperationException();
                case RoutingAssignerArgs.IoStyle.Output:
                    return 6;
                case RoutingAssignerArgs.IoStyle.Input:
                    return 5;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
    }
}
