/*
 * Walks a router card's memory image word by word and copies what it finds into the card model and
 * its hosted drivers. DisposeFunction is the entry point: it stores a window and a starting
 * offset, then runs these stages in a fixed order: header, hosted card 0, hosted card 1, ADC names
 * and DAC names. Each stage resumes at the offset the previous one left. All stages share the
 * window and CurrentMemoryOffset and move them together, so the offset names the word the window
 * is positioned on. A stage returns Stop when the window runs out, which ends the walk early but
 * still counts as success.
 */
namespace RouterCard
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.IODevice.Memory;
    using PRIRORA.IOCard;
    using PRIRORA.NetworkTypes.MidiLib;
    using PRIRORA.RouterCard;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Reads a Router card's contents from a memory window
    /// </summary>
    internal sealed class DeploymentDesignerSymbolSite : IDisposable
    {
        /// <summary>
        /// Offsets at or past this value lie beyond the header, so ProcessHeader does nothing for
        /// them; a start offset of 30 goes straight to hosted card 0.
        /// </summary>
        private const int FirstCardOffset = 30;

        /// <summary>
        /// Word offset where the ADC names begin; names are indexed in ten-word steps from here, so
        /// offset 200 maps to index 1.
        /// </summary>
        private const int AdcNamesOffset = 190;

        /// <summary>
        /// Tells DisposeFunction whether the next stage may run; Stop comes back when the window is
        /// exhausted or, for DAC names, when a name is missing.
        /// </summary>
        private enum ProcessResult
        {
            Continue,
            Stop
        }

        /// <summary>
        /// The card must be non-null, because every stage reads or writes it.
        /// </summary>
        public DeploymentDesignerSymbolSite( Card041 routerCard )
        {
            PriroraAssert.Assert( routerCard != null, "routerCard != null" );
            this.RouterCard = routerCard;
        }

        public Card041 RouterCard
        {
            get;
            set;
        }

        private MemoryWindow MemoryWindow
        {
            get;
            set;
        }

        /// <summary>
        /// Word offset of the window's current position within the card layout; the stages compare
        /// it with the layout's named offsets to decide what each word means.
        /// </summary>
        private DockingPaneTableSymbolSite CurrentMemoryOffset
        {
            get;
            set;
        }

        /// <summary>
        /// Returns null instead of throwing when the card hosts fewer than cardIndex + 1 cards, so
        /// callers can skip updates for an absent slot.
        /// </summary>
        private CardDriver GetHostedCard( int cardIndex)
        {
            var array = this.RouterCard.HostedIOCards;
            if( array.Length <= cardIndex)
            {
                return null;
            }
            else
            {
                return array[cardIndex];
            }
        }

        private bool IsProcessing
        {
            get;
            set;
        }

        /// <summary>
        /// Returns false only when an inactive card fails EditPluginAndSaveStream; every other
        /// path, including an early Stop, returns true. The finally block clears the window and
        /// resets the offset even if a stage throws, so no window from one call stays on the
        /// object.
        /// </summary>
        public bool DisposeFunction(
                MemoryWindow              memoryWindow,
                DockingPaneTableSymbolSite  startOffset)
        {
            try
            {
                this.CurrentMemoryOffset = startOffset;
                this.MemoryWindow = memoryWindow;
                this.IsProcessing = true;

                // For an inactive card the caller's window and offset are replaced. The card's
                // EditPluginAndSaveStream gets the window first, then a new window is built over
                // all of its memory from word 0, and reading restarts at activeSession.
                if (!this.RouterCard.IsActive)
                {
                    if (!this.RouterCard.EditPluginAndSaveStream(this.MemoryWindow))
                    {
                        return false;
                    }

                    var words = this.MemoryWindow.GetMemory();
                    this.MemoryWindow = new MemoryWindow(words, 0, (uint)words.Length);
                    this.CurrentMemoryOffset = DockingPaneTableSymbolSite.activeSession;
                }

                // Stop from any stage means the memory ended early; the remaining stages are
                // skipped and the result is still true.
                if (this.ProcessHeader() == ProcessResult.Stop)
                {
                    return true;
                }

                // When card 0 is present, its words run up to and including sessionMap. When it is
                // absent, the window is skipped up to firstKeywords.
                if (this.ProcessHostedCard(0, DockingPaneTableSymbolSite.sessionMap, DockingPaneTableSymbolSite.firstKeywords) == ProcessResult.Stop)
                {
                    return true;
                }

                if (this.ProcessHostedCard(1, DockingPaneTableSymbolSite.managerID, DockingPaneTableSymbolSite.versionToken) == ProcessResult.Stop)
                {
                    return true;
                }

                if (this.ProcessAdcNames() == ProcessResult.Stop)
                {
                    return true;
                }

                // DAC names are the last stage, so their result is not needed.
                this.ProcessDacNames();
                return true;
            }
            finally
            {
                this.IsProcessing = false;
                this.MemoryWindow = null;
                this.CurrentMemoryOffset = DockingPaneTableSymbolSite.activeSession;
            }
        }

        /// <summary>
        /// Decodes the header in ranges: rack identity words before firstPath, GPI words before
        /// rootCategory, status words before firstProps, then padding up to evenMask and the card
        /// name from evenMask onward. Each range loop resumes from the current offset, so a walk
        /// that starts mid-header picks up at the matching word.
        /// </summary>
        private ProcessResult ProcessHeader()
        {
            if( (int)this.CurrentMemoryOffset >= FirstCardOffset )
            {
                return ProcessResult.Continue;
            }

            // An offset in this range that is not listed below throws ApplicationException instead
            // of being misread.
            while( this.CurrentMemoryOffset < DockingPaneTableSymbolSite.firstPath )
            {
                switch( this.CurrentMemoryOffset)
                {
                    default:
                        throw new ApplicationException( "Unexpected memory offset" );
                    case DockingPaneTableSymbolSite.activeSession:
                        // The word is read at the current position, then the shared one-word skip
                        // advances the window and the offset together.
                        this.RouterCard.RackType = this.MemoryWindow.GetCurrent().GetWord();
                        goto case DockingPaneTableSymbolSite.optionsCache;
                    case DockingPaneTableSymbolSite.parentLock:
                        this.RouterCard.RackId = this.MemoryWindow.GetCurrent().GetWord();
                        goto case DockingPaneTableSymbolSite.optionsCache;
                    case DockingPaneTableSymbolSite.optionsCache:
                    case DockingPaneTableSymbolSite.managerCollection:
                    case DockingPaneTableSymbolSite.valuesPosition:
                        if( !this.SkipWords( 1))
                        {
                            return ProcessResult.Stop;
                        }
                        break;
                }
            }

            // Both GPI words are optional; ProcessGpiWord steps over a word when there is no
            // driver or no matching word object.
            while( this.CurrentMemoryOffset < DockingPaneTableSymbolSite.rootCategory )
            {
                switch( this.CurrentMemoryOffset)
                {
                    default:
                        throw new ApplicationException( "Unexpected memory offset" );
                    case DockingPaneTableSymbolSite.firstPath:
                        if (this.ProcessGpiWord(driver => driver.OutputsWord ) != ProcessResult.Continue)
                        {
                            return ProcessResult.Stop;
                        }
                        break;
                    case DockingPaneTableSymbolSite.timerDisposed:
                        if (this.ProcessGpiWord(driver => driver.InputsWord) != ProcessResult.Continue)
                        {
                            return ProcessResult.Stop;
                        }
                        break;
                }
            }

            // Status words are decoded only while the walk is still before evenMask. Offsets in
            // this range that are not listed are stepped over without being decoded.
            if( this.CurrentMemoryOffset < DockingPaneTableSymbolSite.evenMask )
            {
                while( this.CurrentMemoryOffset < DockingPaneTableSymbolSite.firstProps )
                {
                    switch( this.CurrentMemoryOffset)
                    {
                        case DockingPaneTableSymbolSite.rootCategory:
                        {
                            var word = this.MemoryWindow.GetCurrent().GetWord();
                            this.RouterCard.Trace.TraceEvent(
                                    TraceEventType.Verbose,
                                    0,
                                    "Got card return status {0}",
                                    word);
                            break;
                        }

                        case DockingPaneTableSymbolSite.nameCount:
                        {
                            var word = this.MemoryWindow.GetCurrent().GetWord();
                            this.RouterCard.Trace.TraceEvent(
                                    TraceEventType.Verbose,
                                    0,
                                    "Got rack firmware Id {0}",
                                    word);
                            this.RouterCard.FirmwareVersion = word;
                            break;
                        }

                        case DockingPaneTableSymbolSite.logCache:
                        {
                            var inputCardStatus = this.MemoryWindow.GetCurrent().GetWord();
                            this.RouterCard.Trace.TraceEvent(
                                    TraceEventType.Verbose,
                                    0,
                                    "Got I/O card 0 status {0}",
                                    inputCardStatus );

                            var hostedCard = this.GetHostedCard( 0 );
                            if( hostedCard != null )
                            {
                                // A non-zero status marks card 0 fitted and 0 marks it not fitted;
                                // with no hosted card at index 0 the status is only traced.
                                hostedCard.IsFitted = inputCardStatus != 0;
                            }
                            break;
                        }

                        case DockingPaneTableSymbolSite.currentCaption:
                        {
                            var word = this.MemoryWindow.GetCurrent().GetWord();
                            this.RouterCard.Trace.TraceEvent(
                                    TraceEventType.Verbose,
                                    0,
                                    "Got I/O card 0 firmware Id {0}",
                                    word);

                            var hostedCard = this.GetHostedCard( 0 );
                            if( hostedCard != null)
                            {
                                hostedCard.FirmwareVersion = word;
                            }
                            break;
                        }

                        case DockingPaneTableSymbolSite.propStoreList:
                        {
                            var outputCardStatus = this.MemoryWindow.GetCurrent().GetWord();
                            this.RouterCard.Trace.TraceEvent(
                                    TraceEventType.Verbose,
                                    0,
                                    "Got I/O card 1 status {0}",
                                    outputCardStatus);

                            var hostedCard = this.GetHostedCard(1);
                            if( hostedCard != null)
                            {
                                hostedCard.IsFitted = outputCardStatus != 0;
                            }
                            break;
                        }

                        case DockingPaneTableSymbolSite.lastUrl:
                        {
                            var word = this.MemoryWindow.GetCurrent().GetWord();
                            this.RouterCard.Trace.TraceEvent(
                                    TraceEventType.Verbose,
                                    0,
                                    "Got I/O card 1 firmware Id {0}",
                                    word);

                            var hostedCard = this.GetHostedCard(1);
                            if( hostedCard != null)
                            {
                                hostedCard.FirmwareVersion = word;
                            }
                            break;
                        }
                    }

                    // Every word in the status range, decoded or not, advances the window and
                    // offset by exactly one word here.
                    if( !this.SkipWords(1))
                    {
                        return ProcessResult.Stop;
                    }
                }

                // Skips the gap from the current offset up to evenMask, so the name read starts
                // exactly at evenMask.
                if( !this.SkipWords( DockingPaneTableSymbolSite.evenMask - this.CurrentMemoryOffset ))
                {
                    return ProcessResult.Stop;
                }
            }

            if ( this.CurrentMemoryOffset >= DockingPaneTableSymbolSite.evenMask )
            {
                // The card name reads itself from the window at this offset and reports how many
                // words it used; the offset then moves by the same count.
                var words = this.RouterCard.NameInMemory.HandleMemoryChanged( this.MemoryWindow, (uint)this.CurrentMemoryOffset );
                // An empty window after the read means the memory ended; the offset is left as it
                // was because no later stage runs.
                if( this.MemoryWindow.Remaining == 0u)
                {
                    return ProcessResult.Stop;
                }
                this.CurrentMemoryOffset += words;
            }

            return ProcessResult.Continue;
        }

        /// <summary>
        /// Hands one GPI word to the driver's word object chosen by wordSelector. If there is no
        /// GPI driver or the selector yields null, one word is skipped instead. Either way a
        /// successful step advances the offset by one word.
        /// </summary>
        private ProcessResult ProcessGpiWord(
                Func<GpiIODriver,WordInMemory> wordSelector )
        {
            var gpiDriver = this.RouterCard.GpiIODriver;
            if( gpiDriver != null)
            {
                var wordInMemory = wordSelector( gpiDriver);
                if( wordInMemory != null )
                {
                    // The window is not moved here, so the word object's handler has to advance it
                    // one word to keep the window and offset aligned.
                    wordInMemory.HandleMemoryChanged( this.MemoryWindow, (uint)this.CurrentMemoryOffset);
                    if( this.MemoryWindow.Remaining == 0u)
                    {
                        return ProcessResult.Stop;
                    }
                    ++this.CurrentMemoryOffset;
                    return ProcessResult.Continue;
                }
            }

            if( !this.SkipWords(1))
            {
                return ProcessResult.Stop;
            }
            return ProcessResult.Continue;
        }

        /// <summary>
        /// Feeds the words of the hosted card at cardIndex to its registered word objects. With a
        /// card present, every offset up to and including lastOffset is visited: registered offsets
        /// go to their WordsInMemory entry and the others are stepped over one word at a time. With
        /// no card, the window is skipped straight to endOffset, and nothing moves if the offset is
        /// already at or past endOffset.
        /// </summary>
        private ProcessResult ProcessHostedCard(
                int                         cardIndex,
                DockingPaneTableSymbolSite    lastOffset,
                DockingPaneTableSymbolSite  endOffset )
        {
            var array = this.RouterCard.HostedIOCards;
            var cardDriver = ( array.Length > cardIndex) ? array[cardIndex] : null;

            if( cardDriver == null)
            {
                if( this.CurrentMemoryOffset < endOffset && !this.SkipWords(endOffset - this.CurrentMemoryOffset))
                {
                    return ProcessResult.Stop;
                }
            }
            else
            {
                while( this.CurrentMemoryOffset <= lastOffset )
                {
                    WordInMemory wordInMemory;
                    if ( cardDriver.WordsInMemory.TryGetValue( (uint)this.CurrentMemoryOffset, out wordInMemory ) )
                    {
                        wordInMemory.HandleMemoryChanged( this.MemoryWindow, (uint)this.CurrentMemoryOffset );
                    }
                    else
                    {
                        this.MemoryWindow.Move( 1 );
                    }

                    // The check runs after each word, so a window that ends exactly on the last
                    // word still yields Stop.
                    if( this.MemoryWindow.Remaining == 0u)
                    {
                        return ProcessResult.Stop;
                    }
                    ++this.CurrentMemoryOffset;
                }
            }

            return ProcessResult.Continue;
        }

        /// <summary>
        /// Reads ADC names from the current offset up to verticalLayoutList, each name using as
        /// many words as its handler reports. At the first missing name, or when there is no
        /// AnalogueIO, the rest of the ADC region is skipped in a single move.
        /// </summary>
        private ProcessResult ProcessAdcNames()
        {
            while( this.CurrentMemoryOffset < DockingPaneTableSymbolSite.verticalLayoutList )
            {
                // Integer division maps ten-word slots to indices: offsets 190 to 199 give 0, and
                // 215 gives 2.
                var index = ((int)this.CurrentMemoryOffset - AdcNamesOffset) / 10;

                var analogIn = this.RouterCard.AnalogueIO?.GetAdcName((uint)index);
                if( analogIn == null)
                {
                    var remainingWords = DockingPaneTableSymbolSite.verticalLayoutList - this.CurrentMemoryOffset;
                    // A short move means the window ended inside the ADC region.
                    if( this.MemoryWindow.Move(remainingWords) != remainingWords)
                    {
                        return ProcessResult.Stop;
                    }
                    this.CurrentMemoryOffset += remainingWords;
                }
                else
                {
                    var words = analogIn.HandleMemoryChanged( this.MemoryWindow, (uint)this.CurrentMemoryOffset);
                    if( this.MemoryWindow.Remaining == 0u)
                    {
                        return ProcessResult.Stop;
                    }
                    this.CurrentMemoryOffset += words;
                }
            }

            return ProcessResult.Continue;
        }

        /// <summary>
        /// Reads DAC names from the current offset up to outputGroupList, indexed in ten-word slots
        /// counted from verticalLayoutList. Unlike the ADC stage, a missing name stops the walk
        /// instead of skipping ahead.
        /// </summary>
        private ProcessResult ProcessDacNames()
        {
            while( this.CurrentMemoryOffset < DockingPaneTableSymbolSite.outputGroupList )
            {
                var index = ((int)this.CurrentMemoryOffset - (int)DockingPaneTableSymbolSite.verticalLayoutList) / 10;

                var analogOut = this.RouterCard.AnalogueIO?.GetDacName((uint)index);
                if( analogOut == null )
                {
                    return ProcessResult.Stop;
                }

                var words = analogOut.HandleMemoryChanged( this.MemoryWindow, (uint)this.CurrentMemoryOffset);
                if( this.MemoryWindow.Remaining == 0u)
                {
                    return ProcessResult.Stop;
                }
                this.CurrentMemoryOffset += words;
            }

            return ProcessResult.Continue;
        }

        /// <summary>
        /// Moves the window and the offset together. On a short move it returns false and leaves
        /// the offset unchanged, although the window has already moved by fewer words.
        /// </summary>
        private bool SkipWords(int count)
        {
            if( this.MemoryWindow.Move(count) != count)
            {
                return false;
            }
            this.CurrentMemoryOffset += count;
            return true;
        }

        #region IDisposable Members

        /// <summary>
        /// The finalizer passes false, so only an explicit Dispose drops the card and window
        /// references.
        /// </summary>
        ~DeploymentDesignerSymbolSite()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Release all resources used by this object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Release all resources used by this object.
        /// </summary>
        /// <param name="disposing">
        /// True when the object is being disposed deliberately (in contrast
        /// to being automatically disposed during garbage collection.
        /// </param>
        private void Dispose(bool disposing)
        {
            // Only the card and window references are dropped here.
            if( disposing )
            {
                this.RouterCard = null;
                this.MemoryWindow = null;
            }
        }

        #endregion //IDisposable Members
    }

}
