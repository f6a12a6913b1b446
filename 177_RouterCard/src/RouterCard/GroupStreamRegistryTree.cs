/*
 * Reads a router card's memory image and copies its values into the card object, its hosted I/O
 * cards, its GPI driver and its analogue I/O blocks. QuoteOptions is the only entry point. It
 * installs the window and a start offset, then runs the section readers in a fixed order: rack
 * header, hosted card 0, hosted card 1, first analogue block, second analogue block. All readers
 * share MemoryWindow and CurrentMemoryOffset and advance the offset as they consume the window. An
 * Abort from any section stops the rest, and the finally block clears the shared state.
 */
using System;
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.IODevice.Memory;
using IOCard;
using PRIRORA.NetworkTypes;

namespace RouterCard
{
    internal sealed class GroupStreamRegistryTree : IDisposable
    {
        private PRIRORA.RouterCard.Card041 routerCard;

        /// <summary>
        /// Window being read; null outside a QuoteOptions call and after Dispose.
        /// </summary>
        private PageDictionaryRegistryTree memoryWindow;

        /// <summary>
        /// Layout position of the next word, compared against VectorHelperRegistryTree boundaries
        /// to decide which section and field comes next.
        /// </summary>
        private VectorHelperRegistryTree currentMemoryOffset;

        /// <summary>
        /// True only while QuoteOptions runs; its finally block resets it.
        /// </summary>
        private bool isProcessing;

        /// <summary>
        /// Delegates to GetFirstGpiBlock and GetSecondGpiBlock, created on first use in
        /// ReadRackHeader and shared by all instances.
        /// </summary>
        private static Func<PRIRORA.RouterCard.GpiIODriver, DialogManagerRegistryTree> firstGpiBlockSelector;

        private static Func<PRIRORA.RouterCard.GpiIODriver, DialogManagerRegistryTree> secondGpiBlockSelector;

        /// <summary>
        /// Outcome of a section reader; Abort means the window could not supply the next word or
        /// block, so QuoteOptions reads no further sections.
        /// </summary>
        private enum ReadResult
        {
            Continue,

            Abort
        }

        public GroupStreamRegistryTree(PRIRORA.RouterCard.Card041 routerCard)
        {
            this.RouterCard = routerCard;
        }

        public PRIRORA.RouterCard.Card041 RouterCard
        {
            get
            {
                return this.routerCard;
            }

            set
            {
                this.routerCard = value;
            }
        }

        private PageDictionaryRegistryTree MemoryWindow
        {
            get
            {
                return this.memoryWindow;
            }

            set
            {
                this.memoryWindow = value;
            }
        }

        private VectorHelperRegistryTree CurrentMemoryOffset
        {
            get
            {
                return this.currentMemoryOffset;
            }

            set
            {
                this.currentMemoryOffset = value;
            }
        }

        /// <summary>
        /// Returns null when index is past the end of HostedIOCards, so a rack with fewer cards
        /// just skips those updates.
        /// </summary>
        private AddinLoaderRegistryTree GetHostedCard(int index)
        {
            var cards = this.RouterCard.HostedIOCards;

            return (cards.Length > index) ? cards[index] : null;
        }

        private bool IsProcessing
        {
            get
            {
                return this.isProcessing;
            }

            set
            {
                this.isProcessing = value;
            }
        }

        /// <summary>
        /// Returns false only when FindRegistryAndTestStream rejects the window; an Abort from any
        /// section still returns true and leaves the values already copied in place.
        /// </summary>
        public bool QuoteOptions(PageDictionaryRegistryTree memoryWindow, VectorHelperRegistryTree startOffset)
        {
            try
            {
                this.CurrentMemoryOffset = startOffset;
                this.MemoryWindow = memoryWindow;
                this.IsProcessing = true;

                // When HideGroup is false, the words extracted by SortForm are wrapped in a fresh
                // window starting at zero and the offset restarts at urlList, so startOffset only
                // takes effect when HideGroup is true.
                if (!this.RouterCard.HideGroup)
                {
                    if (!this.RouterCard.FindRegistryAndTestStream(this.MemoryWindow))
                    {
                        return false;
                    }

                    var words = this.MemoryWindow.SortForm();

                    this.MemoryWindow = new PageDictionaryRegistryTree(words, 0U, (uint)words.Length);

                    this.CurrentMemoryOffset = VectorHelperRegistryTree.urlList;
                }

                if (this.ReadRackHeader() == ReadResult.Abort)
                {
                    return true;
                }
                
                // Card 0 reads every offset through keywordsPosition (95), or if absent skips to
                // rootWindow (110); card 1 then continues from there through filterInitialized
                // (189), or skips to uriToken (190).
                if (this.ReadHostedCard(0, VectorHelperRegistryTree.keywordsPosition, VectorHelperRegistryTree.rootWindow) == ReadResult.Abort)
                {
                    return true;
                }
                
                if (this.ReadHostedCard(1, VectorHelperRegistryTree.filterInitialized, VectorHelperRegistryTree.uriToken) == ReadResult.Abort)
                {
                    return true;
                }

                if (this.ReadFirstAnalogueBlock() == ReadResult.Abort)
                {
                    return true;
                }

                if (this.ReadSecondAnalogueBlock() == ReadResult.Abort)
                {
                    return true;
                }

                return true;
            }
            finally
            {
                // Runs on every exit path, including exceptions, so a later call never starts from
                // the previous read's window or position.
                this.IsProcessing = false;

                this.MemoryWindow = null;

                this.CurrentMemoryOffset = VectorHelperRegistryTree.urlList;
            }
        }

        /// <summary>
        /// Reads the header region below rootValues in four stages: rack type and id at 0 and 1,
        /// the GPI blocks at 5 and 6, status and firmware words at 7 to 12, then the name block
        /// from 20. A start offset of 30 or more skips the whole header.
        /// </summary>
        private ReadResult ReadRackHeader()
        {
            if (this.CurrentMemoryOffset >= VectorHelperRegistryTree.rootValues)
            {
                return ReadResult.Continue;
            }
            
            // Offsets 2 to 4 are consumed without being stored; the default case can only be
            // reached by a negative start offset.
            while (this.CurrentMemoryOffset < VectorHelperRegistryTree.categoryID)
            {
                switch (this.CurrentMemoryOffset)
                {
                    case VectorHelperRegistryTree.urlList:
                        this.RouterCard.RackType = DiskDictionaryRegistryTree.JoinAspect(this.MemoryWindow.SplitStore());
                        break;

                    case VectorHelperRegistryTree.cancelInitialized:
                        this.RouterCard.RackId = DiskDictionaryRegistryTree.JoinAspect(this.MemoryWindow.SplitStore());
                        break;

                    case VectorHelperRegistryTree.parentVersion:
                    case VectorHelperRegistryTree.childUrl:
                    case VectorHelperRegistryTree.userDataID:
                        break;
                        
                    default:
                        throw new ApplicationException("Unexpected memory offset");
                }

                // Skip(1) moves both the window and the offset past the current word; if the
                // window cannot move, the header read aborts.
                if (!this.Skip(1))
                {
                    return ReadResult.Abort;
                }
            }
            
            // Runs only when the offset is 5 or 6; start offsets from 7 to 29 bypass it.
            while (this.CurrentMemoryOffset < VectorHelperRegistryTree.queryCache)
            {
                switch (this.CurrentMemoryOffset)
                {
                    case VectorHelperRegistryTree.categoryID:
                        // Cached so that the method group is converted to a delegate once rather
                        // than on every read.
                        if (firstGpiBlockSelector == null)
                        {
                            firstGpiBlockSelector = GetFirstGpiBlock;
                        }

                        if (this.ReadGpiBlock(firstGpiBlockSelector) != ReadResult.Continue)
                        {
                            return ReadResult.Abort;
                        }

                        break;

                    case VectorHelperRegistryTree.keywordsCount:
                        if (secondGpiBlockSelector == null)
                        {
                            secondGpiBlockSelector = GetSecondGpiBlock;
                        }

                        if (this.ReadGpiBlock(secondGpiBlockSelector) != ReadResult.Continue)
                        {
                            return ReadResult.Abort;
                        }

                        break;

                    default:
                        throw new ApplicationException("Unexpected memory offset");
                }
            }

            if (this.CurrentMemoryOffset < VectorHelperRegistryTree.userDataCollection)
            {
                // Offsets 7 to 12 carry status and firmware words; offsets 13 to 19 never enter
                // this loop and are skipped by the alignment below.
                while (this.CurrentMemoryOffset < VectorHelperRegistryTree.variableCollection)
                {
                    switch (this.CurrentMemoryOffset)
                    {
                        case VectorHelperRegistryTree.queryCache:
                            var returnStatus = DiskDictionaryRegistryTree.JoinAspect(this.MemoryWindow.SplitStore());

                            this.RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got card return status {0}", returnStatus);
                            break;

                        case VectorHelperRegistryTree.containerCollection:
                            var rackFirmwareId = DiskDictionaryRegistryTree.JoinAspect(this.MemoryWindow.SplitStore());

                            this.RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got rack firmware Id {0}", rackFirmwareId);
                            this.RouterCard.FirmwareVersion = rackFirmwareId;
                            break;

                        case VectorHelperRegistryTree.categoryEnabled:
                            var card0Status = DiskDictionaryRegistryTree.JoinAspect(this.MemoryWindow.SplitStore());

                            this.RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 0 status {0}", card0Status);
                            
                            var statusCard0 = this.GetHostedCard(0);
                            if (statusCard0 != null)
                            {
                                // A nonzero status word sets the flag on hosted card 0, and zero
                                // clears it.
                                statusCard0.UncheckPackageAndTestStream = (card0Status != 0);
                            }

                            break;

                        case VectorHelperRegistryTree.lineList:
                            var card0FirmwareId = DiskDictionaryRegistryTree.JoinAspect(this.MemoryWindow.SplitStore());

                            this.RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 0 firmware Id {0}", card0FirmwareId);
                            
                            var firmwareCard0 = this.GetHostedCard(0);
                            if (firmwareCard0 != null)
                            {
                                firmwareCard0.FirmwareVersion = card0FirmwareId;
                            }

                            break;

                        case VectorHelperRegistryTree.namesLength:
                            var card1Status = DiskDictionaryRegistryTree.JoinAspect(this.MemoryWindow.SplitStore());

                            this.RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 1 status {0}", card1Status);
                            
                            var statusCard1 = this.GetHostedCard(1);
                            if (statusCard1 != null)
                            {
                                statusCard1.UncheckPackageAndTestStream = (card1Status != 0);
                            }

                            break;

                        case VectorHelperRegistryTree.userDataInitialized:
                            var card1FirmwareId = DiskDictionaryRegistryTree.JoinAspect(this.MemoryWindow.SplitStore());

                            this.RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 1 firmware Id {0}", card1FirmwareId);
                            
                            var firmwareCard1 = this.GetHostedCard(1);
                            if (firmwareCard1 != null)
                            {
                                firmwareCard1.FirmwareVersion = card1FirmwareId;
                            }

                            break;
                    }

                    if (!this.Skip(1))
                    {
                        return ReadResult.Abort;
                    }
                }
                
                // Aligns to userDataCollection: after the loop the offset is 13, so Skip(7)
                // reaches 20; a start offset of 15 would skip 5.
                if (!this.Skip(20 - (int)this.CurrentMemoryOffset))
                {
                    return ReadResult.Abort;
                }
            }

            // Also true for start offsets 20 to 29. The name block reports how many words it used,
            // and that count advances the offset; a LoadControl of zero on the window counts as
            // failure.
            if (this.CurrentMemoryOffset >= VectorHelperRegistryTree.userDataCollection)
            {
                var length = ((BuilderContextRegistryTree)this.RouterCard.NameInMemory).CloneCommand(this.MemoryWindow, (uint)this.CurrentMemoryOffset);

                if (this.MemoryWindow.LoadControl == 0U)
                {
                    return ReadResult.Abort;
                }

                this.CurrentMemoryOffset += length;
            }

            return ReadResult.Continue;
        }

        /// <summary>
        /// Copies the GPI block that selector picks from the card's GpiIODriver at the current
        /// offset, then advances exactly one offset. With no driver or no block, the word is
        /// skipped instead. Abort comes from a zero LoadControl or a failed skip.
        /// </summary>
        private ReadResult ReadGpiBlock(Func<PRIRORA.RouterCard.GpiIODriver, DialogManagerRegistryTree> selector)
        {
            var driver = this.RouterCard.GpiIODriver;

            if (driver != null)
            {
                var block = selector(driver);

                if (block != null)
                {
                    block.CloneCommand(this.MemoryWindow, (uint)this.CurrentMemoryOffset);

                    if (this.MemoryWindow.LoadControl == 0U)
                    {
                        return ReadResult.Abort;
                    }

                    // The offset moves by one here whatever CloneCommand did to the window.
                    this.CurrentMemoryOffset += 1;

                    return ReadResult.Continue;
                }
            }

            if (!this.Skip(1))
            {
                return ReadResult.Abort;
            }

            return ReadResult.Continue;
        }

        /// <summary>
        /// With a card present, walks each offset through lastOffset inclusive. Offsets found in
        /// the card's ReduceQueueAndTestStream map are copied by their block, and all others move
        /// the window one word. Without a card, the window jumps straight to endOffset. For
        /// example, card 0 starting at 30 makes 66 passes and ends at 96.
        /// </summary>
        private ReadResult ReadHostedCard(int cardIndex, VectorHelperRegistryTree lastOffset, VectorHelperRegistryTree endOffset)
        {
            var cards = this.RouterCard.HostedIOCards;

            var card = (cards.Length > cardIndex) ? cards[cardIndex] : null;

            if (card == null)
            {
                // The short-circuit skips the call when the offset has already reached endOffset,
                // so no negative count is passed.
                if (this.CurrentMemoryOffset < endOffset && !this.Skip((int)endOffset - (int)this.CurrentMemoryOffset))
                {
                    return ReadResult.Abort;
                }

                return ReadResult.Continue;
            }

            while (this.CurrentMemoryOffset <= lastOffset)
            {
                if (card.ReduceQueueAndTestStream.TryGetValue((uint)this.CurrentMemoryOffset, out DialogManagerRegistryTree block))
                {
                    block.CloneCommand(this.MemoryWindow, (uint)this.CurrentMemoryOffset);
                }
                else
                {
                    // The count moved is not compared here; the LoadControl test below is the
                    // single abort check for both branches.
                    this.MemoryWindow.NavigateSolution(1);
                }

                if (this.MemoryWindow.LoadControl == 0U)
                {
                    return ReadResult.Abort;
                }

                // Advances one offset per pass in either branch.
                this.CurrentMemoryOffset += 1;
            }

            return ReadResult.Continue;
        }

        /// <summary>
        /// Fills analogue blocks below handlerCollection (510), choosing each by (offset - 190) /
        /// 10: offset 190 gives block 0 and 205 gives block 1. When no block is returned, the rest
        /// of the region up to 510 is skipped in one move, which ends the loop.
        /// </summary>
        private ReadResult ReadFirstAnalogueBlock()
        {
            while (this.CurrentMemoryOffset < VectorHelperRegistryTree.handlerCollection)
            {
                var index = (uint)((int)this.CurrentMemoryOffset - 190) / 10U;
                var analogueIO = this.RouterCard.AnalogueIO;
                var block = analogueIO != null ? analogueIO.LoadControl(index) : null;

                if (block == null)
                {
                    var remaining = 510 - (int)this.CurrentMemoryOffset;
                    if (this.MemoryWindow.NavigateSolution(remaining) != remaining)
                    {
                        return ReadResult.Abort;
                    }

                    this.CurrentMemoryOffset += remaining;
                }
                else
                {
                    // The block returns the number of words it used; for example, a 10-word block
                    // at 200 moves the offset to 210, which selects block 2 next.
                    var length = block.CloneCommand(this.MemoryWindow, (uint)this.CurrentMemoryOffset);

                    if (this.MemoryWindow.LoadControl == 0U)
                    {
                        return ReadResult.Abort;
                    }

                    this.CurrentMemoryOffset += length;
                }
            }

            return ReadResult.Continue;
        }

        /// <summary>
        /// Same pattern from 510 to wrapperLength (830), with index (offset - 510) / 10 taken from
        /// QuoteOptions, so offset 520 selects block 1. Here a missing block or a missing
        /// AnalogueIO aborts instead of skipping.
        /// </summary>
        private ReadResult ReadSecondAnalogueBlock()
        {
            while (this.CurrentMemoryOffset < VectorHelperRegistryTree.wrapperLength)
            {
                var index = (uint)((int)this.CurrentMemoryOffset - 510) / 10U;
                var analogueIO = this.RouterCard.AnalogueIO;
                var block = analogueIO != null ? analogueIO.QuoteOptions(index) : null;
                
                if (block == null)
                {
                    return ReadResult.Abort;
                }

                var length = block.CloneCommand(this.MemoryWindow, (uint)this.CurrentMemoryOffset);

                if (this.MemoryWindow.LoadControl == 0U)
                {
                    return ReadResult.Abort;
                }

                this.CurrentMemoryOffset += length;
            }

            return ReadResult.Continue;
        }

        /// <summary>
        /// Moves the window count words and advances the offset by the same count only if the whole
        /// move succeeded; a short move leaves the offset unchanged and returns false.
        /// </summary>
        private bool Skip(int count)
        {
            if (this.MemoryWindow.NavigateSolution(count) != count)
            {
                return false;
            }

            this.CurrentMemoryOffset += count;

            return true;
        }

        /// <summary>
        /// Passes false, which releases nothing; only Dispose clears the references.
        /// </summary>
        ~GroupStreamRegistryTree()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nulls RouterCard and MemoryWindow, so QuoteOptions cannot run afterwards unless
        /// RouterCard is set again.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.RouterCard = null;

                this.MemoryWindow = null;
            }
        }

        /// <summary>
        /// Selectors for ReadGpiBlock: the first block is the driver's LoadControl and the second
        /// is its InsertPane.
        /// </summary>
        private static DialogManagerRegistryTree GetFirstGpiBlock(PRIRORA.RouterCard.GpiIODriver driver)
        {
            return driver.LoadControl;
        }

        private static DialogManagerRegistryTree GetSecondGpiBlock(PRIRORA.RouterCard.GpiIODriver driver)
        {
            return driver.InsertPane;
        }
    }
}
