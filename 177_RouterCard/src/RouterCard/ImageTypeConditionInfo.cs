/*
 * Decodes a card memory image, one word per offset, into the router card's model. It reads header
 * fields for the rack and its two hosted I/O cards, then the words each hosted card registers,
 * then the ADC and DAC name blocks. CheckMenu is the only public entry point. It puts the window
 * and the starting offset into fields that every Parse method reads and moves. For an inactive
 * card it first re-reads memory from the hardware and starts from the first header offset. Stages
 * run in a fixed order, and any stage that returns Stop ends the pass.
 */
using System;
using PRIRORA.IOCard;
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice;
using PRIRORA.RouterCard;
using System.Linq;
using System.Diagnostics;

namespace RouterCard
{
    sealed class ImageTypeConditionInfo : IDisposable
    {
        private Card041 routerCard;
        private MemoryWindow memoryWindow;
        /// <summary>
        /// Logical offset of the word under the window's cursor. Every move of the window must be
        /// matched by the same change here, and Advance does both for most steps.
        /// </summary>
        private PaneTokenConditionInfo currentMemoryOffset;
        private bool isProcessing;

        /// <summary>
        /// Continue lets CheckMenu go on to the next stage. Stop means the window ran out or a move
        /// fell short, and it ends the pass.
        /// </summary>
        enum ParseResult
        {
            Continue,
            Stop
        }
 
        public ImageTypeConditionInfo(Card041 routerCard)
        {
            RouterCard = routerCard;
        }

        public Card041 RouterCard
        {
            get { return routerCard; }
            set { routerCard = value; }
        }

        private MemoryWindow MemoryWindow 
        { 
            get { return memoryWindow; }
            set { memoryWindow = value; }
        }

        private PaneTokenConditionInfo CurrentMemoryOffset 
        {
            get { return currentMemoryOffset; }
            set { currentMemoryOffset = value; }
        }
        /// <summary>
        /// Returns null instead of throwing when the rack hosts fewer than cardIndex + 1 cards, so
        /// header entries for an absent card are read and then discarded.
        /// </summary>
        private CardDriver GetHostedCard(int cardIndex)
        { 
            CardDriver[] cards = RouterCard.HostedIOCards;

            if (cards.Length <= cardIndex)
                return null;

            return cards[cardIndex];
        }

        private bool IsProcessing
        {
            get { return isProcessing; }
            set { isProcessing = value; }
        }
        /// <summary>
        /// Returns false only when reading the inactive card's memory fails. A pass that stops
        /// early because the window ran out still returns true.
        /// </summary>
        public bool CheckMenu(MemoryWindow memory, PaneTokenConditionInfo startOffset)
        {
            try
            {
                CurrentMemoryOffset = startOffset;
                MemoryWindow = memory;

                IsProcessing = true;

                if (!RouterCard.IsActive)
                { // the card is not active
                    // get the latest memory from the card
                    if (!RouterCard.ListDockingPaneAndDisconnectNetwork(MemoryWindow))
                    { // reading hardware memory failed
                        return false;
                    }

                    // make a copy of the memory - the memory will get clobbered
                    uint[] words = MemoryWindow.GetMemory();
                    // The copy is addressed from word 0, so the offset is reset to the first
                    // header offset to match it.
                    MemoryWindow = new MemoryWindow(words, 0, (uint)words.Length);

                    CurrentMemoryOffset = PaneTokenConditionInfo.activeManager;
                }

                // Stages run in offset order: header, hosted card 0, hosted card 1, ADC names,
                // then DAC names. Each stage starts where the previous one left
                // CurrentMemoryOffset.
                if (ParseHeader() == ParseResult.Stop)
                    return true;
                // Card 0 handles words up to and including keywordsToken. If card 0 is absent,
                // parsing skips straight to firstKeywords.
                if (ParseHostedCard(0, PaneTokenConditionInfo.keywordsToken, PaneTokenConditionInfo.firstKeywords)
                    == ParseResult.Stop)
                    return true;
                if (ParseHostedCard(1, PaneTokenConditionInfo.nodeLength, PaneTokenConditionInfo.currentLock)
                    == ParseResult.Stop)
                    return true;
                if (ParseAdcNames() == ParseResult.Stop)
                    return true;
                // ParseDacNames is the last stage, so its result does not change the return value.
                ParseDacNames();
                return true;
            }
            finally
            {
                // Clearing state in finally keeps one pass's window and offset out of the next
                // pass, even when a parse throws.
                IsProcessing = false;
                MemoryWindow = null;
                CurrentMemoryOffset = PaneTokenConditionInfo.activeManager;
            }
        }

        private ParseResult ParseHeader()
        {
            // A start offset of 30 or more lies past the whole header, so header parsing is
            // skipped.
            if ((int)CurrentMemoryOffset >= 30)
                return ParseResult.Continue;

            // Below offset 5 only these five members are accepted, and any other offset throws.
            // Rack type and rack id are read and then reach the one-word Advance of the other
            // three cases through goto.
            while ((int)CurrentMemoryOffset < 5)
            {
                switch (CurrentMemoryOffset)
                {
                    case PaneTokenConditionInfo.activeManager:
                        RouterCard.RackType = MemoryWindow.GetCurrent().GetWord();
                        goto case PaneTokenConditionInfo.outputDisposed;
                    case PaneTokenConditionInfo.wrapperSet:
                        RouterCard.RackId = MemoryWindow.GetCurrent().GetWord();
                        goto case PaneTokenConditionInfo.outputDisposed;
                    case PaneTokenConditionInfo.outputDisposed:
                    case PaneTokenConditionInfo.optionsCollection:
                    case PaneTokenConditionInfo.windowHeader:
                        if (!Advance(1))
                            return ParseResult.Stop;
                        break;
                    default:
                        throw new ApplicationException("Unexpected memory offset");
                }
            }

            // Offsets 5 and 6 hold two GPI words. Each is handed to the GPI driver's NavigateLine
            // or CheckMenu word when one is present.
            while ((int)CurrentMemoryOffset < 7)
            {
                switch (CurrentMemoryOffset)
                {
                    case PaneTokenConditionInfo.childContainer:
                        if (ParseGpiWord(driver => driver.NavigateLine) == ParseResult.Stop)
                            return ParseResult.Stop;
                        break;
                    case PaneTokenConditionInfo.linePosition:
                        if (ParseGpiWord(driver => driver.CheckMenu) == ParseResult.Stop)
                            return ParseResult.Stop;
                        break;
                    default:
                        throw new ApplicationException("Unexpected memory offset");
                }
            }

            if ((int)CurrentMemoryOffset < 20)
            {
                // Up to offset 13 the status and firmware words of the rack and both hosted cards
                // are read. Offsets with no case are stepped over by the Advance after the switch.
                while ((int)CurrentMemoryOffset < 13)
                {
                    switch (CurrentMemoryOffset)
                    {
                        case PaneTokenConditionInfo.activeLine:
                            {
                                ushort statusCode = MemoryWindow.GetCurrent().GetWord();

                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0,
                                     "Got card return status {0}", statusCode);
                            }
                            break;

                        case PaneTokenConditionInfo.nextHandler:
                            {
                                ushort firmwareVersionCode = MemoryWindow.GetCurrent().GetWord();

                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0,
                                    "Got rack firmware Id {0}", firmwareVersionCode);

                                RouterCard.FirmwareVersion = (int)firmwareVersionCode;
                            }
                            break;

                        case PaneTokenConditionInfo.reasonSet:
                            {
                                ushort statusCode = MemoryWindow.GetCurrent().GetWord();

                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0,
                                     "Got I/O card 0 status {0}", statusCode);

                                CardDriver card = GetHostedCard(0);

                                if (card != null)
                                {
                                    // A zero status word marks the card as not fitted; any other
                                    // value marks it fitted.
                                    card.IsFitted = (statusCode != 0);
                                }
                            }
                            break;

                        case PaneTokenConditionInfo.currentCaption:
                            {
                                ushort firmwareVersionCode = MemoryWindow.GetCurrent().GetWord();

                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0,
                                    "Got I/O card 0 firmware Id {0}", firmwareVersionCode);

                                CardDriver card = GetHostedCard(0);

                                if (card != null)
                                {
                                    card.FirmwareVersion = (int)firmwareVersionCode;
                                }
                            }
                            break;

                        case PaneTokenConditionInfo.lastContainer:
                            {
                                ushort statusCode = MemoryWindow.GetCurrent().GetWord();

                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0,
                                     "Got I/O card 1 status {0}", statusCode);

                                CardDriver card = GetHostedCard(1);

                                if (card != null)
                                {
                                    card.IsFitted = (statusCode != 0);
                                }
                            }
                            break;

                        case PaneTokenConditionInfo.filterSet:
                            {
                                ushort firmwareVersionCode = MemoryWindow.GetCurrent().GetWord();

                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0,
                                    "Got I/O card 1 firmware Id {0}", firmwareVersionCode);
                                CardDriver card = GetHostedCard(1);

                                if (card != null)
                                {
                                    card.FirmwareVersion = (int)firmwareVersionCode;
                                }
                            }
                            break;
                    }

                    if (!Advance(1))
                        return ParseResult.Stop;
                }
                // Skips the unused words up to offset 20. For example, leaving the loop at 13
                // advances 7 words.
                if (!Advance(20 - (int)CurrentMemoryOffset))
                    return ParseResult.Stop;
            }
            if ((int)CurrentMemoryOffset >= 20)
            {
                // The name handler returns how many words it used, and the offset moves by that
                // count; for example, 20 plus a returned 10 gives 30. If the window is already
                // used up, the pass stops before the offset is updated.
                ushort totalMemoryUsed = RouterCard.NameInMemory.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);

                if (MemoryWindow.Remaining == 0)
                    return ParseResult.Stop;
                CurrentMemoryOffset += totalMemoryUsed;
            }

            return ParseResult.Continue;
        }

        /// <summary>
        /// Hands the word at the current offset to the driver word that selectWord picks. With no
        /// GPI driver, or no such word, the offset is simply stepped over.
        /// </summary>
        private ParseResult ParseGpiWord(Func<GpiIODriver, WordInMemory> selectWord)
        {
            GpiIODriver card = RouterCard.GpiIODriver;


            if (card != null)
            {
                WordInMemory wim = selectWord.Invoke(card);

                if (wim != null)
                {
                    wim.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);

                    if (MemoryWindow.Remaining == 0)
                        return ParseResult.Stop;
                    // The window is not moved here, so offset and window stay aligned only if the
                    // handler consumes exactly one word.
                    CurrentMemoryOffset += 1;
                    return ParseResult.Continue;
                }
                // Otherwise we have to process the memory offset manually.
            }

            if (!Advance(1))
                return ParseResult.Stop;
            return ParseResult.Continue;
        }

        /// <summary>
        /// Covers one hosted card's region. If the card is present, each offset up to lastOffset
        /// goes to the word the card registers there. If there is no card, the window jumps to
        /// endOffset.
        /// </summary>
        private ParseResult ParseHostedCard(int cardIndex, PaneTokenConditionInfo lastOffset, PaneTokenConditionInfo endOffset)
        {
            CardDriver[] cards = RouterCard.HostedIOCards;
            CardDriver card = cards.Length > cardIndex ? cards[cardIndex] : null;

            if (card == null)
            {
                // Nothing is skipped if the offset has already reached endOffset, for instance
                // when the pass started later in memory.
                if (CurrentMemoryOffset < endOffset && !Advance((int)endOffset - (int)CurrentMemoryOffset))
                    return ParseResult.Stop;
            }
            else
            {
                while (CurrentMemoryOffset <= lastOffset)
                {
                    if (card.WordsInMemory.TryGetValue((uint)CurrentMemoryOffset, out WordInMemory wordInMemory))
                    {
                        wordInMemory.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                    }
                    else
                    { // no word at this offset - so move on.
                        // Unregistered offsets are stepped over by one word, so the window keeps
                        // pace with the offset.
                        MemoryWindow.Move(1);
                    }
                    // Stops once the last word of the window has been handled, before the offset
                    // is stepped past it.
                    if (MemoryWindow.Remaining == 0)
                        return ParseResult.Stop;
                    CurrentMemoryOffset += 1;
                }
            }
            return ParseResult.Continue;
        }

        private ParseResult ParseAdcNames()
        {
            while ((int)CurrentMemoryOffset < 510)
            { // analogue I/O devices
                // Each ADC name takes a 10-offset block starting at 190; for example, offset 215
                // gives block (215 - 190) / 10 = 2.
                uint block = (uint)((int)CurrentMemoryOffset - 190) / 10u;
                NameStringInMemory adcName = RouterCard.AnalogueIO?.GetAdcName(block);

                // With no analogue I/O, or no name for this block, the rest of the ADC region is
                // skipped in one move to offset 510.
                if (adcName == null)
                {
                    int offset = 510 - (int)CurrentMemoryOffset;
                    if (MemoryWindow.Move(offset) != offset)
                        return ParseResult.Stop;
                    CurrentMemoryOffset += offset;
                    continue;
                }
                ushort totalMemoryUsed = adcName.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);

                if (MemoryWindow.Remaining == 0)
                    return ParseResult.Stop;
                CurrentMemoryOffset += totalMemoryUsed;
            }
            return ParseResult.Continue;
        }

        private ParseResult ParseDacNames()
        {

            while ((int)CurrentMemoryOffset < 830)
            { // analogue I/O devices
                // DAC blocks start at 510; for example, offset 530 gives block (530 - 510) / 10 =
                // 2.
                uint block = (uint)((int)CurrentMemoryOffset - 510) / 10u;
                NameStringInMemory dacName = RouterCard.AnalogueIO?.GetDacName(block);

                // Unlike the ADC loop, a missing DAC name ends parsing instead of skipping the
                // region.
                if (dacName == null)
                    return ParseResult.Stop;
                ushort totalMemoryUsed = dacName.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);

                if (MemoryWindow.Remaining == 0)
                    return ParseResult.Stop;
                CurrentMemoryOffset += totalMemoryUsed;
            }

            return ParseResult.Continue;
        }

        /// <summary>
        /// Returns false without updating the offset when the window moved fewer words than
        /// requested. The callers turn that into Stop.
        /// </summary>
        private bool Advance(int count)
        {
            if (MemoryWindow.Move(count) != count)
                return false;
            CurrentMemoryOffset += count;
            return true;
        }

        /// <summary>
        /// The finalizer passes false, which releases nothing. Only an explicit Dispose clears the
        /// card and window references.
        /// </summary>
        ~ImageTypeConditionInfo()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                RouterCard = null; // release the logical information
                MemoryWindow = null; // and physical memory
                
            }
        }
    }
}
