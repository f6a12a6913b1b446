/*
 * Unpacks a card information message from a memory window into a Card041, walking the message word
 * by word by offset. QuoteReference sets the shared window and offset fields and may verify and
 * re-wrap the data first. It then calls the readers in a fixed order: card info, hosted card 0,
 * hosted card 1, the lower analogue range and the upper analogue range. Each reader continues from
 * the offset the previous one left and returns Stop when a read or skip does not complete, which
 * ends the pass. The finally block then clears the window and resets the offset to zero for the
 * next call.
 */
using System;
using System.Diagnostics;
using IOCard;
using PRIRORA.IODevice.Memory;
using PRIRORA.RouterCard;

namespace RouterCard
{
    #region OutlineCollectionServerLayout

    internal sealed class OutlineCollectionServerLayout : IDisposable
    {
        // ---[ ProcessingResult ]-------------------------------------------

        private enum ProcessingResult
        { 
            /// <summary>
            /// Continue is 0 and Stop is 1. So where ReadCardInfo compares a ReadGpiData result
            /// against 0, it is testing for Stop.
            /// </summary>
            Continue, 
            Stop 
        }; 

        // ---[ Working Variables ]--------------------------------------------------------

        private Card041 card;
        /// <summary>
        /// The readers use this without a null check, and QuoteReference clears it in its finally
        /// block, so they only work during a QuoteReference call.
        /// </summary>
        private StubSiteServerLayout memoryWindow = null;
        /// <summary>
        /// Position of the next word, in ToolbarHelperServerLayout field units. As an enum field it
        /// starts at the default value, nextPropStore (0).
        /// </summary>
        private ToolbarHelperServerLayout currentMemoryOffset;
        /// <summary>
        /// True only while QuoteReference is running.
        /// </summary>
        private bool isProcessing = false;

        // ---[ Constructor ]--------------------------------------------------------------

        public OutlineCollectionServerLayout(Card041 card)
        {
            RouterCard = card;
        }

        // ---[ Properties ]--------------------------------------------------------------

        public Card041 RouterCard
        {
            get { return card; }
            set { card = value; }
        }

        private StubSiteServerLayout MemoryWindow
        {
            get { return memoryWindow; }
            set { memoryWindow = value; }
        }

        private ToolbarHelperServerLayout CurrentMemoryOffset
        {
            get { return currentMemoryOffset; }
            set { currentMemoryOffset = value; }
        }

        // ---[ Privates ]--------------------------------------------------------------

        TextFileTokenServerLayout GetHostedCard(int cardIndex)
        {
            TextFileTokenServerLayout[] cards = RouterCard.HostedIOCards;

            // An index at or past the end of HostedIOCards yields null, so a chassis with fewer
            // slots is handled the same way as an empty slot.
            if (cards.Length <= cardIndex)
                return null;

            return cards[cardIndex];
        }

        #region IsProcessing

        private bool IsProcessing
        {
            get { return isProcessing; }
            set { isProcessing = value; }
        }

        #endregion

        // ---[ Methods ]----------------------------------------------------------------------

        // This is the main method for processing card messages.
        // It runs as a state machine distinguished using the value of the 
        // memory offset and it requests data of differing data widths depending on
        // the stage of the card information read.

        #region Main QuoteReference Method

        public bool QuoteReference(StubSiteServerLayout memory, ToolbarHelperServerLayout offset)
        {
            try
            {
                // The caller's offset selects the stage where reading starts. For example, an
                // offset of 30 or more skips ReadCardInfo's fixed fields entirely.
                CurrentMemoryOffset = offset;
                MemoryWindow = memory;

                IsProcessing = true;

                // Check if card status message is clocked (i.e has checksum) and check it.

                if (!RouterCard.FindReference)
                {
                    // When FindReference is false, ReplaceOptions must accept the window first. A
                    // false result here is the only way QuoteReference returns false.
                    if (RouterCard.ReplaceOptions(MemoryWindow) == false)
                        return false;

                    uint[] data = MemoryWindow.SortReference();
                    // The new window covers all the words returned by SortReference, starting from
                    // index 0.
                    MemoryWindow = new StubSiteServerLayout(data, 0, (uint)data.Length);

                    // The checksum included the memory offset that we need to work out
                    // the rest of the message, so we need to re-sync the memory offset before
                    // proceeding to unpack the message.

                    CurrentMemoryOffset = ToolbarHelperServerLayout.nextPropStore;
                }

                // A Stop from any stage still makes QuoteReference return true, so a short message
                // is not reported to the caller as a failure.
                if (ReadCardInfo() == OutlineCollectionServerLayout.ProcessingResult.Stop)
                    return true;

                // Card 0 is read through offset 95, or skipped up to 110 if it is absent. Card 1
                // uses 189 and 190, and 190 is also the base of the lower analogue range.
                if (ReadHostedCardData(0, ToolbarHelperServerLayout.userDataToken, ToolbarHelperServerLayout.lastReason) == OutlineCollectionServerLayout.ProcessingResult.Stop)
                    return true;

                if (ReadHostedCardData(1, ToolbarHelperServerLayout.namesInstance, ToolbarHelperServerLayout.lastWrapper) == OutlineCollectionServerLayout.ProcessingResult.Stop)
                    return true;

                if (ReadAnalogueIOLowerRange() == OutlineCollectionServerLayout.ProcessingResult.Stop)
                    return true;

                if (ReadAnalogueIOUpperRange() == OutlineCollectionServerLayout.ProcessingResult.Stop)
                    return true;
            }
            finally
            {
                // This runs on every exit, including the ApplicationException thrown for an
                // unexpected offset, so the next call starts with no window and with offset 0.
                IsProcessing = false;
                MemoryWindow = null;

                CurrentMemoryOffset = ToolbarHelperServerLayout.nextPropStore;
            }

            return true;
        }

        private OutlineCollectionServerLayout.ProcessingResult ReadCardInfo()
        {
            // An offset of 30 (queryInstance) or more means the fixed card-info fields are already
            // past, so this stage does nothing.
            if (CurrentMemoryOffset >= ToolbarHelperServerLayout.queryInstance)
                return OutlineCollectionServerLayout.ProcessingResult.Continue;

            // Covers offsets 0 to 4, advancing one offset per pass. Offset 0 stores RackType and
            // offset 1 stores RackId, and each then falls into the shared one-word skip. Offsets 2
            // to 4 are only skipped, so starting from 0 the loop ends at offset 5.
            while (CurrentMemoryOffset < ToolbarHelperServerLayout.filterInitialized)
            {
                switch (CurrentMemoryOffset)
                {
                    case ToolbarHelperServerLayout.nextPropStore:
                        RouterCard.RackType = MemoryWindow.DisableWindow().DeployIcon();
                        // goto case lets the cases that read a value share the one-word skip and
                        // its Stop check.
                        goto case ToolbarHelperServerLayout.activeManager;

                    case ToolbarHelperServerLayout.syncObjectCache:
                        RouterCard.RackId = MemoryWindow.DisableWindow().DeployIcon();
                        goto case ToolbarHelperServerLayout.activeManager;

                    case ToolbarHelperServerLayout.activeManager:
                    case ToolbarHelperServerLayout.wrapperDisposed:
                    case ToolbarHelperServerLayout.firstName:
                        if (SkipMemory(1) == false)
                            return OutlineCollectionServerLayout.ProcessingResult.Stop;
                        break;

                    default:
                        // Any offset below 5 that is not listed, such as a negative one, throws
                        // here.
                        throw new ApplicationException("Unexpected memory offset");
                }
            }

            // Offsets 5 and 6 each pass one word to the GPI driver's QuoteReference and
            // DisconnectAspect data. ReadGpiData advances the offset itself.
            while (CurrentMemoryOffset < ToolbarHelperServerLayout.firstKeywords)
            {
                switch (CurrentMemoryOffset)
                {
                    case ToolbarHelperServerLayout.filterInitialized:
                        if (ReadGpiData(delegate(GpiIODriver driver) 
                            { return driver.QuoteReference; }) != 0)
                            return OutlineCollectionServerLayout.ProcessingResult.Stop;
                        break;

                    case ToolbarHelperServerLayout.timerInstance:
                        if (ReadGpiData(delegate(GpiIODriver driver)
                                                  { return driver.DisconnectAspect; }) != 0)
                            return OutlineCollectionServerLayout.ProcessingResult.Stop;
                        break;

                    default:
                        throw new ApplicationException("Unexpected memory offset");
                }
            }

            // Offsets 7 to 12 hold the status and firmware words for the rack and the two hosted
            // cards. After each case the loop skips one word, so the loop leaves the offset at 13.
            if (CurrentMemoryOffset < ToolbarHelperServerLayout.syncObjectAvailable)
            {
                while (CurrentMemoryOffset < ToolbarHelperServerLayout.line)
                {
                    switch (CurrentMemoryOffset)
                    {
                        case ToolbarHelperServerLayout.firstKeywords:
                            // card return status
                            ushort status = MemoryWindow.DisableWindow().DeployIcon();
                            RouterCard.Trace.TraceEvent(TraceEventType.Information, 0, "Got card return status {0}", status);
                            break;

                        case ToolbarHelperServerLayout.outputLength:
                            // card firmware Id
                            ushort rackFirmware = MemoryWindow.DisableWindow().DeployIcon();
                            RouterCard.Trace.TraceEvent(TraceEventType.Information, 0, "Got rack firmware Id {0}", rackFirmware);
                            RouterCard.FirmwareVersion = rackFirmware;
                            break;

                        case ToolbarHelperServerLayout.handlerDisposed:
                            // card 0 status
                            ushort status0 = MemoryWindow.DisableWindow().DeployIcon();
                            RouterCard.Trace.TraceEvent(TraceEventType.Information, 0, "Got I/O card 0 status {0}", status0);

                            TextFileTokenServerLayout statusCard0 = GetHostedCard(0);

                            // If card slot is available in chassis, set slot interface present status
                            if (statusCard0 != null)
                                statusCard0.CheckMenu = (status0 != 0) ? true : false;

                            break;

                        case ToolbarHelperServerLayout.lastUri:
                            // card 0 firmware Id
                            ushort firmware0 = MemoryWindow.DisableWindow().DeployIcon();
                            RouterCard.Trace.TraceEvent(TraceEventType.Information, 0, "Got I/O card 0 firmware Id {0}", firmware0);

                            TextFileTokenServerLayout firmwareCard0 = GetHostedCard(0);

                            if (firmwareCard0 != null)
                                firmwareCard0.FirmwareVersion = (ushort)firmware0;
                            break;

                        case ToolbarHelperServerLayout.idHandle:
                            // card 1 status
                            ushort status1 = MemoryWindow.DisableWindow().DeployIcon();
                            RouterCard.Trace.TraceEvent(TraceEventType.Information, 0, "Got I/O card 1 status {0}", status1);

                            TextFileTokenServerLayout statusCard1 = GetHostedCard(1);

                            if (statusCard1 != null)
                                statusCard1.CheckMenu = (status1 != 0) ? true : false;

                            break;

                        case ToolbarHelperServerLayout.nextLock:
                            // card 1 firmware Id
                            ushort firmware1 = MemoryWindow.DisableWindow().DeployIcon();
                            RouterCard.Trace.TraceEvent(TraceEventType.Information, 0, "Got I/O card 1 firmware Id {0}", firmware1);

                            TextFileTokenServerLayout firmwareCard1 = GetHostedCard(1);

                            if (firmwareCard1 != null)
                                firmwareCard1.FirmwareVersion = (ushort)firmware1;
                            break;
                    } // switch

                    if (SkipMemory(1) == false)
                        return OutlineCollectionServerLayout.ProcessingResult.Stop;

                } // while

                // Skips the reserved words up to 20. Coming from the loop, the offset is 13, so 7
                // words are skipped; an entry offset of 15 would skip 5.
                if (SkipMemory(ToolbarHelperServerLayout.syncObjectAvailable - CurrentMemoryOffset) == false)
                    return OutlineCollectionServerLayout.ProcessingResult.Stop;

            } // if

            // check to see if card status info includes port and MADI channel info

            if (CurrentMemoryOffset >= ToolbarHelperServerLayout.syncObjectAvailable)
            {
                // NameInMemory returns a width in words, which is added to the offset. For
                // example, a width of 10 from offset 20 leaves the offset at 30.
                ushort dataWidth = RouterCard.NameInMemory.DeploySolution(MemoryWindow, (uint)CurrentMemoryOffset);

                // A zero QuoteReference on the window after a read is treated as the stop
                // condition, here and in every reader below.
                if (MemoryWindow.QuoteReference == 0)
                    return OutlineCollectionServerLayout.ProcessingResult.Stop;

                CurrentMemoryOffset = CurrentMemoryOffset + dataWidth;
            }

            return OutlineCollectionServerLayout.ProcessingResult.Continue;
        }

        private OutlineCollectionServerLayout.ProcessingResult ReadGpiData(Func<GpiIODriver, DirectoryCollectionServerLayout> selectData)
        {
            // If there is no GPI driver, or the selector returns no data, the word is skipped
            // instead of read, so the offset still moves by one.
            GpiIODriver gpiDriver = RouterCard.GpiIODriver;

            if (gpiDriver != null)
            {
                DirectoryCollectionServerLayout data = selectData(gpiDriver);

                if (data != null)
                {
                    data.DeploySolution(MemoryWindow, (uint)CurrentMemoryOffset);

                    if (MemoryWindow.QuoteReference == 0)
                        return OutlineCollectionServerLayout.ProcessingResult.Stop;

                    // After a read the offset moves by exactly one, whatever was read.
                    CurrentMemoryOffset = CurrentMemoryOffset + 1;
                    return OutlineCollectionServerLayout.ProcessingResult.Continue;
                }
            }

            if (SkipMemory(1) == false)
                return OutlineCollectionServerLayout.ProcessingResult.Stop;

            return OutlineCollectionServerLayout.ProcessingResult.Continue;
        }

        private OutlineCollectionServerLayout.ProcessingResult ReadHostedCardData(int cardIndex, ToolbarHelperServerLayout lastOffset, ToolbarHelperServerLayout endOffset)
        {
            TextFileTokenServerLayout[] cards = RouterCard.HostedIOCards;
            TextFileTokenServerLayout hostedCard = cards.Length > cardIndex ? cards[cardIndex] : null;

            // For an absent card the whole block up to endOffset is skipped. If the offset is
            // already at or past endOffset, nothing is skipped and the stage continues.
            if (hostedCard == null)
            {
                if (CurrentMemoryOffset < endOffset && SkipMemory(endOffset - CurrentMemoryOffset) == false)
                    return OutlineCollectionServerLayout.ProcessingResult.Stop;

                return OutlineCollectionServerLayout.ProcessingResult.Continue;
            }

            // Handles every offset up to and including lastOffset. Offsets found in the card's
            // SplitReference map are read by their data object, and other offsets are skipped one
            // word at a time. The loop leaves the offset one past lastOffset, for example at 96
            // for card 0.
            while (CurrentMemoryOffset <= lastOffset)
            {
                DirectoryCollectionServerLayout data;

                if (hostedCard.SplitReference.TryGetValue((uint)CurrentMemoryOffset, out data))
                {
                    data.DeploySolution(MemoryWindow, (uint)CurrentMemoryOffset);
                }
                else
                {
                    MemoryWindow.GenerateDockingPane(1);
                }

                if (MemoryWindow.QuoteReference == 0)
                    return OutlineCollectionServerLayout.ProcessingResult.Stop;

                CurrentMemoryOffset = CurrentMemoryOffset + 1;
            }

            return OutlineCollectionServerLayout.ProcessingResult.Continue;
        }

        private OutlineCollectionServerLayout.ProcessingResult ReadAnalogueIOLowerRange()
        {
            // Lower analogue range, offsets 190 to 509. Each channel spans ten words, so the
            // channel index is (offset - 190) / 10; for example, offset 215 gives channel 2.
            while (CurrentMemoryOffset < ToolbarHelperServerLayout.querySet)
            {
                uint channelIndex = (uint)(CurrentMemoryOffset - ToolbarHelperServerLayout.lastWrapper) / 10u;
                MethodSiteServerLayout analogueIO = RouterCard.AnalogueIO;
                ComponentTreeServerLayout channel = analogueIO != null ? analogueIO.DisconnectAspect(channelIndex) : null;

                if (channel == null)
                {
                    // With no channel, or no AnalogueIO at all, the rest of the range up to 510 is
                    // skipped at once, which also ends the loop. From offset 230 this skips 280
                    // words.
                    int cnt = ToolbarHelperServerLayout.querySet - CurrentMemoryOffset;

                    if (MemoryWindow.GenerateDockingPane(cnt) != cnt)
                        return OutlineCollectionServerLayout.ProcessingResult.Stop;

                    CurrentMemoryOffset = CurrentMemoryOffset + cnt;
                }

                else
                {
                    // A present channel reports how many words it used, and the next pass
                    // recomputes the channel index from the new offset.
                    ushort dataWidth = channel.DeploySolution(MemoryWindow, (uint)CurrentMemoryOffset);

                    if (MemoryWindow.QuoteReference == 0)
                        return OutlineCollectionServerLayout.ProcessingResult.Stop;

                    CurrentMemoryOffset = CurrentMemoryOffset + dataWidth;
                }
            }

            return OutlineCollectionServerLayout.ProcessingResult.Continue;
        }

        private OutlineCollectionServerLayout.ProcessingResult ReadAnalogueIOUpperRange()
        {
            // Upper range, offsets 510 to 829, again ten words per channel, counted from 510 and
            // fetched through QuoteReference rather than DisconnectAspect. Unlike the lower range,
            // a missing channel stops the pass instead of being skipped.
            while (CurrentMemoryOffset < ToolbarHelperServerLayout.urlMap)
            {
                uint channelIndex = (uint)(CurrentMemoryOffset - ToolbarHelperServerLayout.querySet) / 10u;
                MethodSiteServerLayout analogueIO = RouterCard.AnalogueIO;
                ComponentTreeServerLayout channel = analogueIO != null ? analogueIO.QuoteReference(channelIndex) : null;

                if (channel == null)
                    return OutlineCollectionServerLayout.ProcessingResult.Stop;

                ushort dataWidth = channel.DeploySolution(MemoryWindow, (uint)CurrentMemoryOffset);

                if (MemoryWindow.QuoteReference == 0)
                    return OutlineCollectionServerLayout.ProcessingResult.Stop;

                CurrentMemoryOffset = CurrentMemoryOffset + dataWidth;
            }

            return OutlineCollectionServerLayout.ProcessingResult.Continue;
        }

        /// <summary>
        /// Moves the offset by count only when GenerateDockingPane returns exactly count. A short
        /// result returns false and leaves the offset unchanged.
        /// </summary>
        private bool SkipMemory(int count)
        {
            if (MemoryWindow.GenerateDockingPane(count) != count)
                return false;

            CurrentMemoryOffset = CurrentMemoryOffset + count;

            return true;
        }
        #endregion

        #region Dispose Pattern

        // Destructor
        // Finaliser is able to act as a safety net for an undisposed -but released- object.

        ~OutlineCollectionServerLayout()
        {
            // Dispose(false) does nothing, since this class only releases managed references.
            Dispose(false);
        }


        public void Dispose()
        {
            Dispose(true);
            
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The card and window references are only set to null; neither is disposed here.
            if (disposing == true)
            {
                // Dispose(true) can touch the other objects, because they haven't been
                // touched by the finaliser yet.

                RouterCard = null;

                MemoryWindow = null;
            }
        }
        #endregion
    }
    #endregion
}
