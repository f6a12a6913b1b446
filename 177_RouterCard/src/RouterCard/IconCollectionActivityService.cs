using System;
using PRIRORA.IOCard;
using PRIRORA.IODevice.Memory;
using PRIRORA.RouterCard;

namespace RouterCard
{
    /// <summary>
    /// Processes changes to the memory map of a Router card and hands each word to the memory object
    /// that owns it.
    /// </summary>
    internal sealed class IconCollectionActivityService : IDisposable
    {
        #region Fields

        /// <summary>
        /// The offset just past the Card memory fields.
        /// </summary>
        private const int CardAreaEnd = 30;

        private Card041 routerCard;
        private MemoryWindow memoryWindow;
        private ActivityContextActivityService currentMemoryOffset;
        private bool isProcessing;

        #endregion

        #region Construction

        /// <summary>
        /// Initialize a new instance of the <see cref="IconCollectionActivityService"/> class.
        /// </summary>
        /// <param name="routerCard">The Router card.</param>
        public IconCollectionActivityService(Card041 routerCard)
        {
            RouterCard = routerCard;
        }

        #endregion

        /// <summary>
        /// The Router card that "owns" the memory.
        /// </summary>
        public Card041 RouterCard
        {
            get { return routerCard; }
            set { routerCard = value; }
        }

        /// <summary>
        /// Get the memory window that is currently being used.
        /// </summary>
        private MemoryWindow MemoryWindow
        {
            get { return memoryWindow; }
            set { memoryWindow = value; }
        }

        /// <summary>
        /// Get the offset of the memory variable currently being processed.
        /// </summary>
        private ActivityContextActivityService CurrentMemoryOffset
        {
            get { return currentMemoryOffset; }
            set { currentMemoryOffset = value; }
        }

        /// <summary>
        /// Return the I/O card given its index or null if no such card exists.
        /// </summary>
        /// <param name="index"></param>
        /// <returns>A <see cref="CardDriver"/> instance if a card at <paramref name="index"/> exists or null if it does not.</returns>
        private CardDriver GetIOCard(int index)
        {
            // Cards past the end of HostedIOCards read as null, so an index of 1 on a router with
            // one hosted card is treated as no card.
            var myCards = RouterCard.HostedIOCards;
            return myCards.Length > index ? myCards[index] : null;
        }

        /// <summary>
        /// True if this monitor is currently processing memory.
        /// </summary>
        private bool IsProcessing
        {
            get { return isProcessing; }
            set { isProcessing = value; }
        }

        /// <summary>
        /// Process a memory map change.
        /// </summary>
        /// <param name="memoryWindow">The window onto the memory that has changed.</param>
        /// <param name="offset">The offset of the start of the changed part of memory.</param>
        /// <returns>False if an inactive card could not take over the memory; otherwise true.</returns>
        public Boolean CloseStub(MemoryWindow memoryWindow, ActivityContextActivityService offset)
        {
            try
            {
                // Offset, window and flag are all reset in the finally block, so nothing from one
                // change survives into the next call.
                CurrentMemoryOffset = offset;
                MemoryWindow = memoryWindow;
                IsProcessing = true;

                // Any special processing needed?
                if (!RouterCard.IsActive)
                {
                    // An inactive card must first take over the memory; if it cannot, the whole
                    // change is dropped and false is returned.
                    if (!RouterCard.DetachMenuItemAndClonePane(MemoryWindow))
                        return false;

                    // Now all of memory is up to date
                    var window = MemoryWindow.GetMemory();
                    // After takeover the whole memory is treated as changed, so processing
                    // restarts from the first field with a window over all of it.
                    MemoryWindow = new MemoryWindow(window, 0, (uint)window.Length);
                    CurrentMemoryOffset = ActivityContextActivityService.categoryHeader;
                }

                // Process the Card memory fields
                if (ProcessCardArea() != ProcessResult.Continue)
                    return true;

                // Process I/O card 1 area
                if (ProcessIOCardArea(0, ActivityContextActivityService.previousNode, ActivityContextActivityService.lastLock) != ProcessResult.Continue)
                    return true;

                // Process I/O card 2 area
                if (ProcessIOCardArea(1, ActivityContextActivityService.outputCache, ActivityContextActivityService.colorCollection) != ProcessResult.Continue)
                    return true;

                // Process channel input levels area
                if (ProcessInputLevels() != ProcessResult.Continue)
                    return true;

                // Process the channel level values area
                ProcessOutputLevels();
            }
            finally
            {
                IsProcessing = false;
                MemoryWindow = null;
                CurrentMemoryOffset = ActivityContextActivityService.categoryHeader;
            }

            return true;
        }

        /// <summary>
        /// Process the Card and GPI memory fields.
        /// </summary>
        private ProcessResult ProcessCardArea()
        {
            // A change starting at or past word 30 skips the card fields entirely.
            if ((int)CurrentMemoryOffset >= CardAreaEnd)
                return ProcessResult.Continue;

            while (CurrentMemoryOffset < ActivityContextActivityService.dataInitialized)
            {
                switch (CurrentMemoryOffset)
                {
                    case ActivityContextActivityService.categoryHeader:
                        RouterCard.RackType = MemoryWindow.GetCurrent().GetWord();
                        break;
                    case ActivityContextActivityService.containerInstance:
                        RouterCard.RackId = MemoryWindow.GetCurrent().GetWord();
                        break;
                    case ActivityContextActivityService.logCount:
                    case ActivityContextActivityService.versionAvailable:
                    case ActivityContextActivityService.managerList:
                        break;
                    default:
                        // Every word before the GPI area must be one of the listed offsets; any
                        // other offset is treated as a corrupt map and throws.
                        throw new ApplicationException("Unexpected memory offset");
                }

                if (!Skip(1)) return ProcessResult.Abort;
            }

            // Read the GPI levels if there is a GIP I/O card.
            while (CurrentMemoryOffset < ActivityContextActivityService.optionsInstance)
            {
                switch (CurrentMemoryOffset)
                {
                    case ActivityContextActivityService.dataInitialized:
                        // Each GPI word is handed to the GPI driver when one exists, otherwise it
                        // is skipped, so the offset always advances by one.
                        if (ProcessGpiWord(w => w.QuoteOptions) != ProcessResult.Continue) return ProcessResult.Abort;
                        break;
                    case ActivityContextActivityService.currentFilter:
                        if (ProcessGpiWord(w => w.CloseStub) != ProcessResult.Continue) return ProcessResult.Abort;
                        break;
                    default:
                        throw new ApplicationException("Unexpected memory offset");
                }
            }

            // Status and firmware words are read only when the change begins before the name area;
            // unlisted offsets in this range are stepped over without being read.
            if (CurrentMemoryOffset < ActivityContextActivityService.visibleDragImage)
            {
                while (CurrentMemoryOffset < ActivityContextActivityService.viewportHandle)
                {
                    switch (CurrentMemoryOffset)
                    {
                        case ActivityContextActivityService.optionsInstance:
                            {
                                var value = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Got card return status {0}", value);
                                break;
                            }
                        case ActivityContextActivityService.propStoreCollection:
                            {
                                var version = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Got rack firmware Id {0}", version);
                                RouterCard.FirmwareVersion = version;
                                break;
                            }
                        case ActivityContextActivityService.rootWindow:
                            {
                                var value = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Got I/O card 0 status {0}", value);
                                var card = GetIOCard(0);
                                if (card != null)
                                {
                                    // A nonzero status word marks the hosted card as fitted; zero
                                    // marks it as not fitted.
                                    card.IsFitted = value != 0;
                                }
                                break;
                            }
                        case ActivityContextActivityService.timerCollection:
                            {
                                var version = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Got I/O card 0 firmware Id {0}", version);
                                var card = GetIOCard(0);
                                if (card != null)
                                {
                                    card.FirmwareVersion = version;
                                }
                                break;
                            }
                        case ActivityContextActivityService.valuesCount:
                            {
                                var value = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Got I/O card 1 status {0}", value);
                                var card = GetIOCard(1);
                                if (card != null)
                                {
                                    card.IsFitted = value != 0;
                                }
                                break;
                            }
                        case ActivityContextActivityService.generatorHandle:
                            {
                                var version = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Got I/O card 1 firmware Id {0}", version);
                                var card = GetIOCard(1);
                                if (card != null)
                                {
                                    card.FirmwareVersion = version;
                                }
                                break;
                            }
                    }

                    if (!Skip(1)) return ProcessResult.Abort;
                }

                // Any gap between the last status word and the name area is skipped, so name
                // processing always starts exactly at its first offset.
                if (!Skip(ActivityContextActivityService.visibleDragImage - CurrentMemoryOffset))
                    return ProcessResult.Abort;
            }

            if (CurrentMemoryOffset >= ActivityContextActivityService.visibleDragImage)
            {
                // The name consumes a variable number of words and reports how many, and the
                // offset advances by that count.
                var readMemory = RouterCard.NameInMemory.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                // An empty window means the change ended inside this field, so the later areas are
                // not processed.
                if (MemoryWindow.Remaining == 0)
                    return ProcessResult.Abort;
                CurrentMemoryOffset += readMemory;
            }

            return ProcessResult.Continue;
        }

        /// <summary>
        /// Process the GPI memory fields.
        /// </summary>
        private ProcessResult ProcessGpiWord(Func<GpiIODriver, WordInMemory> selectWord)
        {
            var gpiio = RouterCard.GpiIODriver;
            if (gpiio != null)
            {
                var word = selectWord(gpiio);
                if (word != null)
                {
                    word.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                    if (MemoryWindow.Remaining == 0)
                        return ProcessResult.Abort;
                    CurrentMemoryOffset++;
                    return ProcessResult.Continue;
                }
            }

            // Skip both moves the window and advances the offset, keeping the two in step when no
            // word owns this offset.
            return Skip(1) ? ProcessResult.Continue : ProcessResult.Abort;
        }

        /// <summary>
        /// Process an I/O card area.
        /// </summary>
        /// <param name="cardIndex">The index of the I/O card, zero or one.</param>
        /// <param name="lastOffset">The last of the offset values to be read.</param>
        /// <param name="endOffset">The offset just past the area, skipped to when no card is fitted.</param>
        /// <returns></returns>
        private ProcessResult ProcessIOCardArea(int cardIndex, ActivityContextActivityService lastOffset, ActivityContextActivityService endOffset)
        {
            var cards = RouterCard.HostedIOCards;
            var card = cards.Length > cardIndex ? cards[cardIndex] : null;
            // When no card is hosted at this index, the whole area up to endOffset is skipped in
            // one move.
            if (card == null)
                return (CurrentMemoryOffset >= endOffset || Skip(endOffset - CurrentMemoryOffset)) ? ProcessResult.Continue : ProcessResult.Abort;

            // The bound is inclusive, so the word at lastOffset is still processed.
            while (CurrentMemoryOffset <= lastOffset)
            {
                WordInMemory word;
                if (card.WordsInMemory.TryGetValue((uint)CurrentMemoryOffset, out word))
                {
                    word.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                }
                else
                {
                    // Offsets the card does not own are stepped over by one word so the window
                    // stays aligned with the offset.
                    MemoryWindow.Move(1);
                }

                if (MemoryWindow.Remaining == 0)
                    return ProcessResult.Abort;

                CurrentMemoryOffset++;
            }

            return ProcessResult.Continue;
        }

        /// <summary>
        /// Process I/O channel input levels area.
        /// </summary>
        /// <returns></returns>
        private ProcessResult ProcessInputLevels()
        {
            while (CurrentMemoryOffset < ActivityContextActivityService.visibleDragHelper)
            {
                // Each channel takes ten words, so an offset 25 words into the input area maps to
                // channel 2.
                var index = ((uint)CurrentMemoryOffset - (uint)ActivityContextActivityService.syncObjectCollection) / 10;
                var name = RouterCard.AnalogueIO?.GetAdcName(index);
                // The first missing input name ends the input area, and the rest of it is skipped
                // in one move.
                if (name == null)
                {
                    // Skip until the end of the input channel level area
                    var toSkip = ActivityContextActivityService.visibleDragHelper - CurrentMemoryOffset;
                    if (MemoryWindow.Move(toSkip) != toSkip)
                        return ProcessResult.Abort;
                    CurrentMemoryOffset += toSkip;
                }
                else
                {
                    var readMemory = name.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                    if (MemoryWindow.Remaining == 0)
                        return ProcessResult.Abort;
                    CurrentMemoryOffset += readMemory;
                }
            }

            return ProcessResult.Continue;
        }
        
        /// <summary>
        /// Process the read-only values that the Router reports for the output connector levels.
        /// </summary>
        /// <returns></returns>
        private ProcessResult ProcessOutputLevels()
        {
            while (CurrentMemoryOffset < ActivityContextActivityService.visibleDragItemPanel)
            {
                var index = ((uint)CurrentMemoryOffset - (uint)ActivityContextActivityService.visibleDragHelper) / 10;
                var name = RouterCard.AnalogueIO?.GetDacName(index);
                // Unlike inputs, a missing output name aborts rather than skipping, because this
                // is the last area.
                if (name == null)
                    return ProcessResult.Abort;
                var readMemory = name.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                if (MemoryWindow.Remaining == 0)
                    return ProcessResult.Abort;
                CurrentMemoryOffset += readMemory;
            }

            return ProcessResult.Continue;
        }

        /// <summary>
        /// Skip a given number of words in the memory map and update the current memory offset accordingly.
        /// </summary>
        /// <param name="length">The number of words to skip.</param>
        /// <returns>False if the window cannot be moved by the desired distance.</returns>
        private bool Skip(int length)
        {
            // A partial move counts as failure, and the offset is left unchanged so it never runs
            // ahead of the window.
            if (MemoryWindow.Move(length) != length)
                return false;

            CurrentMemoryOffset += length;
            return true;
        }

        #region Dispose pattern

        /// <summary>
        /// Finalize this instance.
        /// </summary>
        ~IconCollectionActivityService()
        {
            // The finalizer passes false, so managed references are cleared only by an explicit
            // Dispose.
            Dispose(false);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// The actual resources cleanup is done in this method.
        /// </summary>
        /// <param name="disposing">if set to <c>true</c> managed resources are cleaned up too.</param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                RouterCard = null;
                MemoryWindow = null;
            }
        }

        #endregion

        /// <summary>
        /// Possible results of processing a memory variable.
        /// </summary>
        private enum ProcessResult
        {
            /// <summary>
            /// The current memory variable was processed. Continue processing any more variables.
            /// </summary>
            Continue,
            /// <summary>
            /// There is no more memory to process, or writing into memory failed. Further variables cannot be processed.
            /// </summary>
            Abort
        }
    }
}
