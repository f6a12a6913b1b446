/*
 * Reads a router card's memory map into the Card041 object, walking it one offset at a time in a
 * fixed order of stages: rack fields, the word tables of hosted card slots 0 and 1, ADC names,
 * then DAC names. RegisterTreeNode holds the MemoryWindow and CurrentMemoryOffset for the length
 * of one call, and every stage moves them forward together, so that the offset always names the
 * position the window is reading. Each stage returns Finished as soon as the window runs out,
 * which ends the whole pass. It returns Continue when the next stage should pick up from the
 * offset it left.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using PRIRORA.UtilsLib;
using PRIRORA.IOCard;
using PRIRORA.IODevice.Memory;
using PRIRORA.RouterCard;

namespace RouterCard
{
    /// <summary>
    /// The loader for the Router card memory map.
    /// </summary>
    /// <remarks>
    /// <para>The reader updates the <see cref="RouterCard"/> with detail as read from the memory map.</para>
    /// <para>It demonstrates this is the way to read the memory, but feels a bit messy.</para>
    /// </remarks>
    sealed class LineLoaderOutlineAttribute : IDisposable
    {
        /// <summary>
        /// Target that every value read from the map is written to; it is set by the constructor
        /// and cleared by Dispose(true).
        /// </summary>
        private Card041 routerCard;
        /// <summary>
        /// Window being read; it holds a value only while RegisterTreeNode is running.
        /// </summary>
        private MemoryWindow memoryWindow;
        /// <summary>
        /// Map offset that matches the window's current position; each stage reads it to decide
        /// which field comes next.
        /// </summary>
        private TeltanexOutlineAttribute currentMemoryOffset;
        /// <summary>
        /// Raised for the length of RegisterTreeNode and lowered in its finally block.
        /// </summary>
        private bool isProcessing;

        /// <summary>
        /// Initialize a new instance of <see cref="LineLoaderOutlineAttribute"/>.
        /// </summary>
        /// <param name="routerCard">The card driver</param>
        public LineLoaderOutlineAttribute(Card041 routerCard)
        {
            // The loader cannot work without a card, because every stage reads from or writes to
            // RouterCard.
            PriroraAssert.Assert(routerCard != null, "routerCard != null");
            RouterCard = routerCard;
        }

        /// <summary>
        /// Read from memory as required to update the card.
        /// </summary>
        /// <param name="memoryWindow">The memory access object</param>
        /// <param name="offset">The memory map offset of the command (mailbox)</param>
        /// <returns><c>false</c> if the card could not be activated; otherwise <c>true</c></returns>
        public bool RegisterTreeNode(MemoryWindow memoryWindow, TeltanexOutlineAttribute offset)
        {
            // Sets up the shared state, then runs the stages in address order, each starting at
            // the offset the one before it reached. A Finished result means the window is used up,
            // and the method still returns true. It returns false only when an inactive card fails
            // to deploy.
            try
            {
                CurrentMemoryOffset = offset;
                MemoryWindow = memoryWindow;
                IsProcessing = true;

                // An inactive card is deployed first. After that it is read again from the start
                // of a fresh window over the whole memory, so the offset passed in is dropped.
                if (!RouterCard.IsActive)
                {
                    if (!RouterCard.DeployDockingPaneAndReplacePage(MemoryWindow))
                        return false;

                    // The new window runs from position 0 over the full buffer, and the offset is
                    // reset to lockCache to match position 0.
                    var tmp = MemoryWindow.GetMemory();
                    MemoryWindow = new MemoryWindow(tmp, 0, (uint)tmp.Length);
                    CurrentMemoryOffset = TeltanexOutlineAttribute.lockCache;
                }

                // A stage returning Finished means no data is left, so the later stages are
                // skipped.
                switch (ReadRackFields())
                {
                    case ReadResult.Finished:
                        return true;
                    default:
                        break;
                }

                // Slot 0's words are read up to messageInstance, or skipped up to lastSession if
                // slot 0 holds no card.
                switch (ReadCardWords(0, TeltanexOutlineAttribute.messageInstance, TeltanexOutlineAttribute.lastSession))
                {
                    case ReadResult.Finished:
                        return true;
                    default:
                        break;
                }

                switch (ReadCardWords(1, TeltanexOutlineAttribute.parentCaption, TeltanexOutlineAttribute.activeFont))
                {
                    case ReadResult.Finished:
                        return true;
                    default:
                        break;
                }

                switch (ReadAdcNames())
                {
                    case ReadResult.Finished:
                        return true;
                    default:
                        break;
                }

                switch (ReadDacNames())
                {
                    case ReadResult.Finished:
                        return true;
                    default:
                        break;
                }
            }
            finally
            {
                // These run on every exit, including the early returns and exceptions, so the
                // window is never kept after the call and the next call starts from a reset
                // offset.
                IsProcessing = false;
                MemoryWindow = null;
                CurrentMemoryOffset = TeltanexOutlineAttribute.lockCache;
            }

            // Reached only when every stage returned Continue, meaning the window outlasted the
            // DAC name range.
            return true;
        }

        /// <summary>
        /// Handles offsets below 30, which are fixed rack words followed by the rack name at offset
        /// 20 and above. Any offset of 30 or more falls straight through. An offset below 5 that is
        /// not one of the listed members throws.
        /// </summary>
        private ReadResult ReadRackFields()
        {
            if ((int)CurrentMemoryOffset >= 30)
                return ReadResult.Continue;

            // RackType and RackId are read at the current position, then the goto reaches the
            // shared Skip(1), which moves the window and the offset on by one. The other members
            // are only stepped over.
            while ((int)CurrentMemoryOffset < 5)
            {
                switch (CurrentMemoryOffset)
                {
                    case TeltanexOutlineAttribute.lockCache:
                        RouterCard.RackType = MemoryWindow.GetCurrent().GetWord();
                        goto case TeltanexOutlineAttribute.userDataMap;
                    case TeltanexOutlineAttribute.lastLog:
                        RouterCard.RackId = MemoryWindow.GetCurrent().GetWord();
                        goto case TeltanexOutlineAttribute.userDataMap;
                    case TeltanexOutlineAttribute.userDataMap:
                    case TeltanexOutlineAttribute.parentPath:
                    case TeltanexOutlineAttribute.currentTimer:
                        if (!Skip(1))
                            return ReadResult.Finished;
                        continue;
                    default:
                        throw new ApplicationException("Unexpected memory offset");
                }
            }


            // Once past the first five offsets, the two GPI words are read through the card's
            // GpiIODriver, outputs and then inputs.
            while ((int)CurrentMemoryOffset < 7)
            {
                switch (CurrentMemoryOffset)
                {
                    case TeltanexOutlineAttribute.pathAvailable:
                        if (ReadGpiWord(driver => driver.OutputsWord) != ReadResult.Continue)
                            return ReadResult.Finished;
                        continue;
                    case TeltanexOutlineAttribute.userDataHeader:
                        if (ReadGpiWord(driver => driver.InputsWord) != ReadResult.Continue)
                            return ReadResult.Finished;
                        continue;
                    default:
                        throw new ApplicationException("Unexpected memory offset");
                }
            }

            // Status and firmware words are read at each offset below 13 and then stepped over one
            // at a time. After that the window skips straight to offset 20. For example, when the
            // loop ends at 13, Skip(7) reaches 20.
            if ((int)CurrentMemoryOffset < 20)
            {
                while ((int)CurrentMemoryOffset < 13)
                {
                    switch (CurrentMemoryOffset)
                    {
                        case TeltanexOutlineAttribute.previousName:
                            {
                                var cardReturnStatus = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got card return status {0}", cardReturnStatus);
                            }
                            break;
                        case TeltanexOutlineAttribute.managerSet:
                            {
                                var firmwareId = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got rack firmware Id {0}", firmwareId);
                                RouterCard.FirmwareVersion = firmwareId;
                            }
                            break;
                        case TeltanexOutlineAttribute.queryCount:
                            {
                                var cardStatus = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 0 status {0}",
                                                            cardStatus);

                                // A non-zero status marks slot 0 as fitted. When that slot is
                                // missing from HostedIOCards the word is only traced.
                                var card = GetHostedCard(0);
                                if (card != null)
                                    card.IsFitted = cardStatus != 0; // It is being actively looked for
                            }
                            break;
                        case TeltanexOutlineAttribute.rootSession:
                            {
                                var firmwareId = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 0 firmware Id {0}",
                                                            firmwareId);

                                var card = GetHostedCard(0);
                                if (card != null)
                                    card.FirmwareVersion = firmwareId;
                            }
                            break;
                        case TeltanexOutlineAttribute.firstVersion:
                            {
                                var cardStatus = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 1 status {0}",
                                                            cardStatus);

                                var card = GetHostedCard(1);
                                if (card != null)
                                    card.IsFitted = cardStatus != 0; // It is being actively looked for
                            }
                            break;
                        case TeltanexOutlineAttribute.previousSession:
                            {
                                var firmwareId = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 1 firmware Id {0}",
                                                            firmwareId);

                                var card = GetHostedCard(1);
                                if (card != null)
                                    card.FirmwareVersion = firmwareId;
                            }
                            break;
                        default:
                            break;
                    }

                    // Move on to the next one
                    if (!Skip(1))
                        return ReadResult.Finished;
                }

                // Skip remaining fields.
                if (!Skip(20 - (int)CurrentMemoryOffset))
                    return ReadResult.Finished;
            }

            // The rack name starting here reports how many offsets it covered, and the offset is
            // moved on by that length. If it uses up the window, the result is Finished.
            if ((int)CurrentMemoryOffset >= 20)
            {
                var len = RouterCard.NameInMemory.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);

                // Have we finished?
                if (MemoryWindow.Remaining == 0)
                    return ReadResult.Finished;

                CurrentMemoryOffset = (TeltanexOutlineAttribute)((uint)CurrentMemoryOffset + len);
            }

            return ReadResult.Continue;
        }

        /// <summary>
        /// Continue means the next stage should run from CurrentMemoryOffset; Finished means the
        /// window is used up.
        /// </summary>
        private enum ReadResult
        {
            Continue,
            Finished,
        }


        /// <summary>
        /// Hands the current word to the GPI word picked by selectWord, then moves the offset on by
        /// one; the window itself is not moved here. With no GpiIODriver, or when the chosen word
        /// is null, the offset is stepped over with Skip(1) instead.
        /// </summary>
        private ReadResult ReadGpiWord(Func<GpiIODriver, WordInMemory> selectWord)
        {
            var portGpiIO = RouterCard.GpiIODriver;

            if (portGpiIO != null)
            {
                var word = selectWord(portGpiIO);
                if (word != null)
                {
                    word.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);

                    if (MemoryWindow.Remaining == 0)
                        return ReadResult.Finished;

                    CurrentMemoryOffset = CurrentMemoryOffset + 1;
                }
                else
                {
                    if (!Skip(1))
                        return ReadResult.Finished;
                }
            }
            else
            {
                if (!Skip(1))
                    return ReadResult.Finished;
            }

            return ReadResult.Continue;
        }

        /// <summary>
        /// When the slot holds a card, each offset up to and including lastOffset goes to the word
        /// registered for it in WordsInMemory. Offsets with no registered word are passed over with
        /// Move(1), so the window stays in line with the offset. An empty slot jumps straight to
        /// endOffset, and does nothing if the offset is already there.
        /// </summary>
        private ReadResult ReadCardWords(int slotId,
                                         TeltanexOutlineAttribute lastOffset,
                                         TeltanexOutlineAttribute endOffset)
        {
            var cards = RouterCard.HostedIOCards;
            var card = (cards.Length > slotId)
                     ? cards[slotId]
                     : null;

            if (card == null)
            {
                if (CurrentMemoryOffset < endOffset && !Skip(endOffset - CurrentMemoryOffset))
                    return ReadResult.Finished;
            }
            else
            {
                while (CurrentMemoryOffset <= lastOffset)
                {
                    if (card.WordsInMemory.TryGetValue((uint)CurrentMemoryOffset, out var word))
                        word.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                    else
                        MemoryWindow.Move(1);

                    if (MemoryWindow.Remaining == 0)
                        return ReadResult.Finished;

                    CurrentMemoryOffset = CurrentMemoryOffset + 1;
                }
            }

            return ReadResult.Continue;
        }


        /// <summary>
        /// ADC names are spaced 10 offsets apart from offset 190. For example, offset 215 gives
        /// (215 - 190) / 10 = 2. When AnalogueIO is missing or has no name for that channel, the
        /// rest of the range up to 510 is jumped in one move.
        /// </summary>
        private ReadResult ReadAdcNames()
        {
            while ((int)CurrentMemoryOffset < 510)
            {
                // Which card is this for?
                var channelNdx = ((uint)CurrentMemoryOffset - 190) / 10;

                var card = RouterCard.AnalogueIO;

                var name = card?.GetAdcName(channelNdx);
                if (name == null)
                {
                    // Move by the end of the card (just before the next card)
                    var moveBy = 510 - (int)CurrentMemoryOffset;
                    // A short move means the window ended before 510, so there is nothing left to
                    // read.
                    if (MemoryWindow.Move(moveBy) != moveBy)
                        return ReadResult.Finished;

                    CurrentMemoryOffset = (TeltanexOutlineAttribute)((int)CurrentMemoryOffset + moveBy);
                }
                else
                {
                    var len = name.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);

                    // Have we finished?
                    if (MemoryWindow.Remaining == 0)
                        return ReadResult.Finished;

                    CurrentMemoryOffset = (TeltanexOutlineAttribute)((uint)CurrentMemoryOffset + len);
                }
            }

            return ReadResult.Continue;
        }


        /// <summary>
        /// DAC names follow from offset 510, also 10 offsets apart, so offset 530 gives channel 2.
        /// Unlike the ADC stage, a missing name here returns Finished and ends the whole pass.
        /// </summary>
        private ReadResult ReadDacNames()
        {
            while ((int)CurrentMemoryOffset < 830)
            {
                // Which card is this for?
                var channelId = ((uint)CurrentMemoryOffset - 510) / 10;

                var card = RouterCard.AnalogueIO;

                var name = card?.GetDacName(channelId);
                if (name == null)
                    return ReadResult.Finished;

                var len = name.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);

                // Have we finished?
                if (MemoryWindow.Remaining == 0)
                    return ReadResult.Finished;

                CurrentMemoryOffset = (TeltanexOutlineAttribute)((uint)CurrentMemoryOffset + len);
            }

            return ReadResult.Continue;
        }


        /// <summary>
        /// Moves the window and the offset together by count. If the window could not move the full
        /// count, the offset is left as it was and false is returned.
        /// </summary>
        bool Skip(int count)
        {
            if (MemoryWindow.Move(count) != count)
                return false;

            CurrentMemoryOffset = CurrentMemoryOffset + count;
            return true;
        }

        /// <summary>
        /// Returns null when slotId is past the end of HostedIOCards.
        /// </summary>
        private CardDriver GetHostedCard(int slotId)
        {
            var cards = RouterCard.HostedIOCards;
            if (cards.Length <= slotId)
                return null;

            return cards[slotId];
        }

        #region IDisposable Members

        /// <summary>
        /// The finalizer path passes false, and Dispose(bool) does nothing for false.
        /// </summary>
        ~LineLoaderOutlineAttribute()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clears the card and window references only when called from Dispose().
        /// </summary>
        void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Dispose managed resources here if any
                RouterCard = null;
                MemoryWindow = null;
            }
        }

        #endregion

        /// <summary>
        /// Get the card on which this object reads/writes data.
        /// </summary>
        public Card041 RouterCard 
        {
          get { return routerCard; }
          set { routerCard = value; }
        }
        private MemoryWindow MemoryWindow { get =>  memoryWindow; set =>  memoryWindow = value; }
        /// <summary>
        /// Get the current position of the memory access
        /// </summary>
        private TeltanexOutlineAttribute CurrentMemoryOffset { get =>  currentMemoryOffset; set =>  currentMemoryOffset = value; }
        private bool IsProcessing { get => isProcessing; set => isProcessing = value; }
    }
}
