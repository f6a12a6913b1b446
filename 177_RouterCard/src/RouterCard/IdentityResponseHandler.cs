using System;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Severity;
using PRIRORA.IOCard;
using PRIRORA.RouterCard;
using PRIRORA.UtilsLib;

namespace RouterCard
{
    /// <summary>
    /// Handles the response message that contains identity information.
    /// </summary>
    /// <remarks>
    /// The response value will be a list of memory locations, arranged in
    /// ascending order; the first item will be a Word containing a return
    /// status, followed by the list of memory locations.
    /// </remarks>

    internal sealed class IdentityResponseHandler : IDisposable
    {
        /// <summary>
        /// Offsets into the identity response. The rack identity ends at 5, the GPIO words at 7 and
        /// the card status at 13. The name block starts at 20, and the whole identity section ends
        /// at 30. ADC names run from 190 to 510, and DAC names run from 510 to 830.
        /// </summary>
        private const ActionFactoryMethodTree IdentityEnd = (ActionFactoryMethodTree)30;
        private const ActionFactoryMethodTree RackIdentityEnd = (ActionFactoryMethodTree)5;
        private const ActionFactoryMethodTree GpioWordsEnd = (ActionFactoryMethodTree)7;
        private const ActionFactoryMethodTree CardStatusEnd = (ActionFactoryMethodTree)13;
        private const ActionFactoryMethodTree NameBlockStart = (ActionFactoryMethodTree)20;
        private const ActionFactoryMethodTree AdcNamesStart = (ActionFactoryMethodTree)190;
        private const ActionFactoryMethodTree AdcNamesEnd = (ActionFactoryMethodTree)510;
        private const ActionFactoryMethodTree DacNamesEnd = (ActionFactoryMethodTree)830;
        /// <summary>
        /// Words per converter name, so offset 190 maps to ADC 0, and offset 200 maps to ADC 1.
        /// </summary>
        private const uint NameLength = 10;

        private Card041 routerCard;
        private MemoryWindow memoryWindow;
        private ActionFactoryMethodTree currentMemoryOffset;
        private bool isProcessing;

        /// <summary>
        /// Initializes a new instance of <see cref="IdentityResponseHandler"/>.
        /// </summary>
        /// <param name="routerCard">The router card being described.</param>
        public IdentityResponseHandler(Card041 routerCard)
        {
            PriroraAssert.Assert(routerCard != null, "routerCard != null");

            RouterCard = routerCard;
        }

        /// <summary>
        /// Gets or sets a reference to the card being described.
        /// </summary>
        public Card041 RouterCard
        {
            get { return routerCard; }
            set { routerCard = value; }
        }

        /// <summary>
        /// Gets or set the memory window.
        /// </summary>
        private MemoryWindow MemoryWindow
        {
            get { return memoryWindow; }
            set { memoryWindow = value; }
        }

        /// <summary>
        /// Gets or sets the current memory offset.
        /// </summary>
        private ActionFactoryMethodTree CurrentMemoryOffset
        {
            get { return currentMemoryOffset; }
            set { currentMemoryOffset = value; }
        }

        /// <summary>
        /// Returns the card at the specified index.
        /// </summary>
        /// <param name="cardIndex">The zero-based index (0 or 1).</param>
        /// <returns>The card object, or null if there is none.</returns>
        private CardDriver GetHostedCard(int cardIndex)
        {
            CardDriver[] cards = RouterCard.HostedIOCards;
            // The hosted card array may hold fewer than two entries; a missing index gives null
            // instead of throwing.
            if (cards.Length <= cardIndex)
                return null;

            return cards[cardIndex];
        }

        /// <summary>
        /// Gets a flag indicating that the identity response is being processed.
        /// </summary>
        private bool IsProcessing
        {
            get { return isProcessing; }
            set { isProcessing = value; }
        }

        /// <summary>
        /// Reads the identity information from the given
        /// <see cref="MemoryWindow"/>, starting at the given memory offset.
        /// </summary>
        /// <param name="window">The memory window.</param>
        /// <param name="startOffset">The memory offset of the first item.</param>
        public bool ProcessResponse(MemoryWindow window, ActionFactoryMethodTree startOffset)
        {
            // The finally block resets the window, the offset and the processing flag on every
            // exit, including an early Stop or a throw.
            try
            {
                CurrentMemoryOffset = startOffset;
                MemoryWindow = window;

                IsProcessing = true;
                
                // When the card is not active, the line must be extracted first; the window is
                // then rebuilt from index 0 and reading starts at the first offset.
                if (!RouterCard.IsActive)
                {
                    // Convert the memories to a MemoryWindow.
                    if (!RouterCard.ExtractClientAndPublishLine(MemoryWindow))
                        return false;

                    uint[] memoryObjects = MemoryWindow.GetMemory();
                    MemoryWindow = new MemoryWindow(memoryObjects, 0, (uint)memoryObjects.Length);
                    CurrentMemoryOffset = ActionFactoryMethodTree.outputCollection;
                }

                // Each stage stops when the window runs out. A Stop result still returns true, so
                // a partial response counts as handled, and later stages are skipped.
                if (ReadIdentity() == ReadStatus.Stop)
                    return true;

                // Card 0's memories are read through rootOptions and skipped up to firstFilter
                // when the card is absent; card 1 uses valuesSet and parentLine in the same way.
                if (ReadCardMemories(0, ActionFactoryMethodTree.rootOptions, ActionFactoryMethodTree.firstFilter) == ReadStatus.Stop)
                    return true;

                if (ReadCardMemories(1, ActionFactoryMethodTree.valuesSet, ActionFactoryMethodTree.parentLine) == ReadStatus.Stop)
                    return true;

                if (ReadAdcNames() == ReadStatus.Stop)
                    return true;

                ReadDacNames();

                return true;
            }
            finally
            {
                IsProcessing = false;
                MemoryWindow = null;
                CurrentMemoryOffset = ActionFactoryMethodTree.outputCollection;
            }
        }

        /// <summary>
        /// Reads the rack identity, GPIO words, card status and name memories.
        /// </summary>
        private ReadStatus ReadIdentity()
        {
            // If the offset is already past the identity section, for example on a continued
            // response, every identity stage is skipped.
            if (CurrentMemoryOffset >= IdentityEnd)
                return ReadStatus.Continue;

            while (CurrentMemoryOffset < RackIdentityEnd)
            {
                switch (CurrentMemoryOffset)
                {
                    case ActionFactoryMethodTree.outputCollection:
                        RouterCard.RackType = MemoryWindow.GetCurrent().GetWord();
                        // After storing the word, control jumps to the shared skip case so the
                        // offset always advances by one.
                        goto case ActionFactoryMethodTree.previousLine;

                    case ActionFactoryMethodTree.childWrapper:
                        RouterCard.RackId = MemoryWindow.GetCurrent().GetWord();
                        goto case ActionFactoryMethodTree.previousLine;

                    // Any offset below RackIdentityEnd that is not listed throws, so the offset
                    // constants must cover every word in that range.
                    default:
                        throw new ApplicationException("Unexpected memory offset");

                    case ActionFactoryMethodTree.previousLine:
                    case ActionFactoryMethodTree.logCollection:
                    case ActionFactoryMethodTree.cancelDisposed:
                        // Note: the return code and 2 identity words are skipped
                        if (!Advance(1))
                            return ReadStatus.Stop;
                        break;
                }
            }

            // GPIO output and input words
            while (CurrentMemoryOffset < GpioWordsEnd)
            {
                switch (CurrentMemoryOffset)
                {
                    case ActionFactoryMethodTree.queryPosition:
                        if (ReadGpioWord(x => x.OutputsWord) == ReadStatus.Stop)
                            return ReadStatus.Stop;
                        break;

                    case ActionFactoryMethodTree.wrapperLength:
                        if (ReadGpioWord(x => x.InputsWord) == ReadStatus.Stop)
                            return ReadStatus.Stop;
                        break;

                    default:
                        throw new ApplicationException("Unexpected memory offset");
                }
            }

            // View the AIO return codes, firmware versions, and "is fitted" flags
            while (CurrentMemoryOffset < CardStatusEnd)
            {
                switch (CurrentMemoryOffset)
                {
                    case ActionFactoryMethodTree.uriList:
                        {
                            // AIO 0 RC:
                            ushort wReturnCode = MemoryWindow.GetCurrent().GetWord();
                            RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got card return status {0}", wReturnCode);
                            break;
                        }

                    case ActionFactoryMethodTree.idCollection:
                        {
                            // Rack firmware version
                            ushort firmware = MemoryWindow.GetCurrent().GetWord();
                            RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got rack firmware Id {0}", firmware);

                            RouterCard.FirmwareVersion = firmware;
                            break;
                        }

                    case ActionFactoryMethodTree.currentLog:
                        {
                            // AIO 0 is fitted flag:
                            ushort fitted = MemoryWindow.GetCurrent().GetWord();
                            RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 0 status {0}", fitted);

                            CardDriver card0 = GetHostedCard(0);
                            if (card0 != null)
                                ((HardwareObject) card0).IsFitted = (fitted != 0);
                            break;
                        }

                    case ActionFactoryMethodTree.outputDisposed:
                        {
                            // AIO 0 firmware version:
                            ushort firmware = MemoryWindow.GetCurrent().GetWord();
                            RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 0 firmware Id {0}",
                                firmware);

                            CardDriver card0 = GetHostedCard(0);
                            if (card0 != null) card0.FirmwareVersion = firmware;
                            break;
                        }
                    
                    case ActionFactoryMethodTree.captionList:
                        {
                            // AIO 1 is fitted flag:
                            ushort fitted = MemoryWindow.GetCurrent().GetWord();
                            RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 1 status {0}", fitted);

                            CardDriver card1 = GetHostedCard(1);
                            if (card1 != null)
                                ((HardwareObject) card1).IsFitted = (fitted != 0);
                            break;
                        }

                    case ActionFactoryMethodTree.childUserData:
                        {
                            // AIO 1 firmware version:
                            ushort firmware = MemoryWindow.GetCurrent().GetWord();
                            RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 1 firmware Id {0}", firmware);

                            CardDriver card1 = GetHostedCard(1);
                            if (card1 != null) card1.FirmwareVersion = firmware;
                            break;
                        }
                }

                // Every status word advances by one, including offsets with no case, so unknown
                // status words are skipped rather than rejected.
                if (!Advance(1))
                    return ReadStatus.Stop;
            }

            // Skip any unknown memories between multi-byte items
            if (CurrentMemoryOffset < NameBlockStart)
            {
                // Jumps straight to offset 20; if the window is shorter than the gap, reading
                // stops.
                if (!Advance(NameBlockStart - CurrentMemoryOffset))
                    return ReadStatus.Stop;
            }

            // Handle the daisy-chained BGIO memories
            if (CurrentMemoryOffset >= NameBlockStart)
            {
                // The name object reads from the window itself and reports how many words it used,
                // and that count moves the offset forward.
                ushort size = RouterCard.NameInMemory.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);

                if (MemoryWindow.Remaining == 0)
                    return ReadStatus.Stop;

                CurrentMemoryOffset += size;
            }

            return ReadStatus.Continue;
        }

        enum ReadStatus
        {
            Continue,
            Stop,
        }

        private ReadStatus ReadGpioWord(Func<GpiIODriver, WordInMemory> selectWord)
        {
            GpiIODriver gpiIO = RouterCard.GpiIODriver;
            if (gpiIO != null)
            {
                // Give the GPO card the memories it has asked for
                WordInMemory word = selectWord(gpiIO);
                // With no GPI driver or no selected word, the position is still advanced by one so
                // later offsets stay aligned.
                if (word != null)
                {
                    word.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);

                    // Stop is checked before the offset is incremented, so an exhausted window
                    // leaves the offset at the word just read.
                    if (MemoryWindow.Remaining == 0)
                        return ReadStatus.Stop;

                    CurrentMemoryOffset++;
                    return ReadStatus.Continue;
                }
            }

            if (!Advance(1))
                return ReadStatus.Stop;

            return ReadStatus.Continue;
        }

        private ReadStatus ReadCardMemories(int cardIndex, ActionFactoryMethodTree lastOffset, ActionFactoryMethodTree endOffset)
        {
            CardDriver[] cards = RouterCard.HostedIOCards;
            CardDriver cardDriver = cards.Length > cardIndex ? cards[cardIndex] : null;

            if (cardDriver == null)
            {
                // The card isn't present, so skip its memories
                if (CurrentMemoryOffset < endOffset && !Advance(endOffset - CurrentMemoryOffset))
                    return ReadStatus.Stop;
            }
            else
            {
                while (CurrentMemoryOffset <= lastOffset)
                {
                    // These memories only exist if the card exists
                    WordInMemory word;
                    // Offsets the card did not register are stepped over one word at a time to
                    // keep the window and the offset in step.
                    if (cardDriver.WordsInMemory.TryGetValue((uint)CurrentMemoryOffset, out word))
                        word.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                    else
                        MemoryWindow.Move(1);

                    if (MemoryWindow.Remaining == 0)
                        return ReadStatus.Stop;
                    CurrentMemoryOffset++;
                }
            }

            return ReadStatus.Continue;
        }

        private ReadStatus ReadAdcNames()
        {
            while (CurrentMemoryOffset < AdcNamesEnd)
            {
                // Each ADC occupies the same number of bytes, so one offset value
                // identifies one adc.
                uint adcIdx = (uint) (CurrentMemoryOffset - AdcNamesStart) / NameLength;
                NameStringInMemory adcName = RouterCard.AnalogueIO == null ? null : RouterCard.AnalogueIO.GetAdcName(adcIdx);

                // The first missing ADC ends the ADC section, and the window jumps to offset 510
                // where the DAC names begin.
                if (adcName == null)
                {
                    // Didn't find an ADC for this memory, so skip over the rest of
                    // the ADC memories.
                    int remainder = AdcNamesEnd - CurrentMemoryOffset;
                    // A short move means the response ended inside the ADC block.
                    if (MemoryWindow.Move(remainder) != remainder)
                        return ReadStatus.Stop;

                    CurrentMemoryOffset += remainder;
                    continue;
                }

                // Read the memory. Note that the ADC is responsible for mapping the
                // memory into the memory window.
                ushort length = adcName.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);

                if (MemoryWindow.Remaining == 0)
                    return ReadStatus.Stop;

                CurrentMemoryOffset += length;
            }

            return ReadStatus.Continue;
        }

        private ReadStatus ReadDacNames()
        {
            while (CurrentMemoryOffset < DacNamesEnd)
            {
                // Each DAC occupies the same number of bytes, so one offset value
                // identifies one dac.
                uint dacIdx = (uint) (CurrentMemoryOffset - AdcNamesEnd) / NameLength;
                NameStringInMemory dacName = RouterCard.AnalogueIO == null ? null : RouterCard.AnalogueIO.GetDacName(dacIdx);

                // A missing DAC name ends reading; the remaining DAC memories are not skipped.
                if (dacName == null)
                    return ReadStatus.Stop;

                ushort length = dacName.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);

                if (MemoryWindow.Remaining == 0)
                    return ReadStatus.Stop;

                CurrentMemoryOffset += length;
            }

            return ReadStatus.Continue;
        }

        /// <summary>
        /// Moves forward in the memories, setting the current memory offset.
        /// </summary>
        /// <param name="toMove">The number of words to move.</param>
        /// <returns><b>true</b> if the whole number was moved; otherwise <b>false</b></returns>
        private bool Advance(int toMove)
        {
            // The offset changes only when the whole move succeeds; after a short move it stays at
            // its old value.
            if (MemoryWindow.Move(toMove) != toMove)
                return false;

            CurrentMemoryOffset += toMove;
            return true;
        }

        #region IDisposable interface

        /// <summary>
        /// The finalizer passes false, so it touches no managed references.
        /// </summary>
        ~IdentityResponseHandler()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the references held by this object.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Release any managed resources here
                RouterCard = null;
                MemoryWindow = null;
            }
        }

        #endregion
    }
}
