/*
 * Parses a block of card control memory into a router card's state: rack fields, GPIO words,
 * status and firmware words, the card name, the words of each hosted I/O card, then ADC and DAC
 * name strings. DisposeGroup sets the shared window and offset, then calls the section readers in
 * a fixed order. Each reader moves the window and CurrentMemoryOffset forward together, and
 * returns EndOfData once the window runs out, which stops the later readers. The offset decides
 * which field the next word belongs to, so the window position and the offset must stay in step.
 */
using System;
using RouterCard;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.IOCard;

namespace PRIRORA.RouterCard
{
    sealed class MemoryUpdatedHandler : IDisposable
    {

        enum ParseResult
        {
            Continue,
            EndOfData
        }

        /// <summary>
        /// These are word positions compared against CurrentMemoryOffset cast to int; each section
        /// reader runs while the offset is below its section's end.
        /// </summary>
        private const int HeaderEndOffset = 30;
        private const int RackFieldsEndOffset = 5;
        private const int GpioFieldsEndOffset = 7;
        private const int StatusFieldsEndOffset = 13;
        private const int NameOffset = 20;
        private const int AnalogueInOffset = 190;
        private const int AnalogueOutOffset = 510;
        private const int AnalogueOutEndOffset = 830;
        /// <summary>
        /// Words taken by each ADC or DAC name slot; used to turn an offset into a name index.
        /// </summary>
        private const uint NameStringSize = 10;

        private Card041 routerCard;
        private MemoryWindow memoryWindow;
        /// <summary>
        /// Word position of the next field to parse; every reader keeps it in step with the
        /// window's position.
        /// </summary>
        private CardControlMemoryAddresses currentMemoryOffset;
        private bool isProcessing;

        public MemoryUpdatedHandler(Card041 routerCard)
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

        private CardControlMemoryAddresses CurrentMemoryOffset
        {
            get { return currentMemoryOffset; }
            set { currentMemoryOffset = value; }
        }

        /// <summary>
        /// Returns null rather than throwing when the card hosts fewer than cardIndex + 1 I/O
        /// cards, so callers must check for null.
        /// </summary>
        private CardDriver GetCardDriver(int cardIndex)
        {
            var cardDrivers = RouterCard.HostedIOCards;
            return cardDrivers.Length > cardIndex
                ? cardDrivers[cardIndex]
                : null;
        }

        private bool IsProcessing
        {
            get { return isProcessing; }
            set { isProcessing = value; }
        }

        /// <summary>
        /// Parses the window from startOffset and returns false only when an inactive card fails to
        /// come online; a window that runs out part way still returns true, and the later sections
        /// are simply not read.
        /// </summary>
        public bool DisposeGroup(MemoryWindow window, CardControlMemoryAddresses startOffset)
        {
            try
            {
                CurrentMemoryOffset = startOffset;
                MemoryWindow = window;
                IsProcessing = true;

                // An inactive card must be brought online before parsing; if that fails nothing is
                // read.
                if (!RouterCard.IsActive)
                {
                    if (!RouterCard.TryBringOnline(MemoryWindow))
                    {
                        return false;
                    }

                    // replace the memory window with a new one that will be
                    // wrapped around the read-back memory
                    var memoryBlock = MemoryWindow.GetMemory();
                    MemoryWindow = new MemoryWindow(memoryBlock, 0, (uint)memoryBlock.Length);
                    // The rebuilt window starts at word 0, so the offset restarts at the first
                    // header field whatever startOffset was.
                    CurrentMemoryOffset = CardControlMemoryAddresses.parentName;
                }

                if (ReadHeader() == ParseResult.EndOfData)
                {
                    return true;
                }

                // Card 0's words run through managerInitialized and card 1's section starts at
                // Fitted2IOCardFirmwareVersionLocation; card 1 then runs through windowDisposed.
                if (ReadCardWords(0, CardControlMemoryAddresses.managerInitialized, CardControlMemoryAddresses.Fitted2IOCardFirmwareVersionLocation) ==
                    ParseResult.EndOfData)
                {
                    return true;
                }

                if (ReadCardWords(1, CardControlMemoryAddresses.keywordsCount, CardControlMemoryAddresses.windowDisposed) ==
                    ParseResult.EndOfData)
                {
                    return true;
                }

                if (ReadAdcNames() == ParseResult.EndOfData)
                {
                    return true;
                }

                if (ReadDacNames() == ParseResult.EndOfData)
                {
                    return true;
                }

                return true;
            }
            finally
            {
                // Clears the per-call state on every exit path, exceptions included, so the next
                // call starts from a fresh window and offset.
                IsProcessing = false;
                MemoryWindow = null;
                CurrentMemoryOffset = CardControlMemoryAddresses.parentName;
            }
        }

        /// <summary>
        /// Reads the header sections up to HeaderEndOffset; an offset already at or past it makes
        /// this a no-op. Each inner loop resumes from wherever CurrentMemoryOffset stands, so a
        /// window that starts mid-header passes over the earlier loops.
        /// </summary>
        private ParseResult ReadHeader()
        {
            if ((int)CurrentMemoryOffset < HeaderEndOffset)
            {
                // Rack fields: each case takes exactly one word, either reading it or skipping it,
                // and an offset that matches no case throws.
                while ((int)CurrentMemoryOffset < RackFieldsEndOffset)
                {
                    switch (CurrentMemoryOffset)
                    {
                        case CardControlMemoryAddresses.parentName:
                            // The word is read at the current position; the shared case below then
                            // moves the window and the offset on by one.
                            RouterCard.RackType = MemoryWindow.GetCurrent().GetWord();
                            goto case CardControlMemoryAddresses.nextWrapper;

                        case CardControlMemoryAddresses.lastSyncObject:
                            RouterCard.RackId = MemoryWindow.GetCurrent().GetWord();
                            goto case CardControlMemoryAddresses.nextWrapper;

                        case CardControlMemoryAddresses.nextWrapper:
                        case CardControlMemoryAddresses.containerSet:
                        case CardControlMemoryAddresses.previousNode:
                            if (!SkipWords(1))
                            {
                                return ParseResult.EndOfData;
                            }
                            break;

                        default:
                            throw new ApplicationException("Unexpected memory offset");
                    }
                }

                // The words at optionsPosition and propStore go to the GPIO driver's outputs and
                // inputs words respectively.
                while ((int)CurrentMemoryOffset < GpioFieldsEndOffset)
                {
                    switch (CurrentMemoryOffset)
                    {
                        case CardControlMemoryAddresses.optionsPosition:
                            if (ReadGpioWord(GetFirstGpioWord) != ParseResult.Continue)
                            {
                                return ParseResult.EndOfData;
                            }
                            break;

                        case CardControlMemoryAddresses.propStore:
                            if (ReadGpioWord(GetSecondGpioWord) != ParseResult.Continue)
                            {
                                return ParseResult.EndOfData;
                            }
                            break;

                        default:
                            throw new ApplicationException("Unexpected memory offset");
                    }
                }

                // Status fields are parsed only while the offset is still before the name area.
                if ((int)CurrentMemoryOffset < NameOffset)
                {
                    while ((int)CurrentMemoryOffset < StatusFieldsEndOffset)
                    {
                        // Offsets with no case here are passed over by the SkipWords below, one
                        // word per pass of the loop.
                        switch (CurrentMemoryOffset)
                        {
                            case CardControlMemoryAddresses.timerEnabled:
                                ushort word = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Got card return status {0}", word);
                                break;

                            case CardControlMemoryAddresses.activeQuery:
                                word = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Got rack firmware Id {0}", word);
                                RouterCard.FirmwareVersion = word;
                                break;

                            case CardControlMemoryAddresses.Fitted1IOCardPresenceLocation:
                                word = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Got I/O card 0 status {0}", word);
                                var driver = GetCardDriver(0);
                                // A nonzero status word marks the card as fitted; with no driver
                                // the word is read but not used.
                                if (driver != null)
                                    driver.IsFitted = word != 0;
                                break;

                            case CardControlMemoryAddresses.Fitted1IOCardLocation:
                                word = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Got I/O card 0 firmware Id {0}", word);
                                driver = GetCardDriver(0);
                                if (driver != null)
                                    driver.FirmwareVersion = word;
                                break;

                            case CardControlMemoryAddresses.Fitted2IOCardPresenceLocation:
                                word = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Got I/O card 1 status {0}", word);
                                driver = GetCardDriver(1);
                                if (driver != null)
                                    driver.IsFitted = word != 0;
                                break;

                            case CardControlMemoryAddresses.Fitted2IOCardLocation:
                                word = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Got I/O card 1 firmware Id {0}", word);
                                driver = GetCardDriver(1);
                                if (driver != null)
                                    driver.FirmwareVersion = word;
                                break;
                        }

                        // Moves on one word after every case, since the cases above only read the
                        // current word.
                        if (!SkipWords(1))
                        {
                            return ParseResult.EndOfData;
                        }
                    }

                    // Jumps from the end of the status fields to the name; from offset 13, for
                    // example, it skips 7 words to reach 20.
                    if(!SkipWords(NameOffset - (int)CurrentMemoryOffset))
                    {
                        return ParseResult.EndOfData;
                    }
                }

                if ((int) CurrentMemoryOffset >= NameOffset)
                {
                    // The name handler takes words from the window and reports how many offsets it
                    // covered, and that count is added to the offset.
                    var incrementCharts = RouterCard.NameInMemory.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                    // An empty window counts as end of data before the offset is moved.
                    if (MemoryWindow.Remaining == 0)
                    {
                        return ParseResult.EndOfData;
                    }
                    CurrentMemoryOffset = (CardControlMemoryAddresses)CurrentMemoryOffset + incrementCharts;
                }
            }

            return ParseResult.Continue;
        }

        /// <summary>
        /// Hands the current word to the GPIO word chosen by selectWord; when there is no GPIO
        /// driver or no such word, the word is skipped so the offset still moves by one.
        /// </summary>
        private ParseResult ReadGpioWord(Func<GpiIODriver, WordInMemory> selectWord)
        {
            var driver = RouterCard.GpiIODriver;

            if (driver != null)
            {
                var serializer = selectWord(driver);
                if (serializer != null)
                {
                    serializer.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                    if (MemoryWindow.Remaining == 0)
                    {
                        return ParseResult.EndOfData;
                    }
                    CurrentMemoryOffset = (CardControlMemoryAddresses)CurrentMemoryOffset + 1;
                    return ParseResult.Continue;
                }
            }

            if (!SkipWords(1))
            {
                return ParseResult.EndOfData;
            }

            return ParseResult.Continue;
        }

        /// <summary>
        /// Reads one hosted I/O card's words from the current offset through lastOffset inclusive.
        /// With no driver for cardIndex, the whole section up to nextSectionOffset is skipped in
        /// one move. With a driver, each offset goes to the WordInMemory registered for it, or one
        /// word is skipped when none is registered.
        /// </summary>
        private ParseResult ReadCardWords(int cardIndex,
            CardControlMemoryAddresses lastOffset, CardControlMemoryAddresses nextSectionOffset)
        {
            var cardDrivers = RouterCard.HostedIOCards;
            var cardDriver = cardDrivers.Length > cardIndex
                ? cardDrivers[cardIndex]
                : null;

            if (cardDriver == null)
            {
                // Skips only if the offset has not yet reached the next section, so a zero or
                // negative count is never passed.
                if (CurrentMemoryOffset < nextSectionOffset && !SkipWords(nextSectionOffset - CurrentMemoryOffset))
                {
                    return ParseResult.EndOfData;
                }
            }
            else while (CurrentMemoryOffset <= lastOffset)
            {
                WordInMemory currentMemory;

                if (cardDriver.WordsInMemory
                    .TryGetValue((uint) CurrentMemoryOffset, out currentMemory))
                {
                    currentMemory.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                }
                else
                {
                    MemoryWindow.Move(1);
                }

                // Checked after every word, so a window that ends exactly on the last word still
                // reports EndOfData.
                if (MemoryWindow.Remaining == 0)
                {
                    return ParseResult.EndOfData;
                }

                CurrentMemoryOffset = (CardControlMemoryAddresses)CurrentMemoryOffset + 1;
            }

            return ParseResult.Continue;
        }

        /// <summary>
        /// Walks the ADC name slots from the current offset up to AnalogueOutOffset; the slot index
        /// is the offset's distance from AnalogueInOffset divided by NameStringSize, so offset 210
        /// gives index 2.
        /// </summary>
        private ParseResult ReadAdcNames()
        {
            while ((int)CurrentMemoryOffset < AnalogueOutOffset)
            {
                uint index = (uint)((int)CurrentMemoryOffset - AnalogueInOffset) / NameStringSize;

                NameStringInMemory property = RouterCard.AnalogueIO?.GetAdcName(index);

                // When there is no name for this index, all remaining ADC words are skipped in one
                // move; at offset 210 that is 300 words, which reaches 510.
                if (property == null)
                {
                    int remainingPropertiesMemoryWords =
                        AnalogueOutOffset - (int) CurrentMemoryOffset;

                    // Move returning fewer words than asked means the window ended inside the ADC
                    // area.
                    if (MemoryWindow.Move(remainingPropertiesMemoryWords) !=
                        remainingPropertiesMemoryWords)
                    {
                        return ParseResult.EndOfData;
                    }

                    CurrentMemoryOffset =
                        (CardControlMemoryAddresses) ((int) CurrentMemoryOffset +
                                                remainingPropertiesMemoryWords);
                }
                else
                {
                    // The name reports how many offsets it used, which moves the offset to the
                    // next slot or to the next part of this one.
                    ushort incrementChats = property.HandleMemoryChanged(MemoryWindow,
                        (uint)CurrentMemoryOffset);

                    if (MemoryWindow.Remaining == 0)
                    {
                        return ParseResult.EndOfData;
                    }

                    CurrentMemoryOffset = (CardControlMemoryAddresses)CurrentMemoryOffset + incrementChats;
                }
            }

            return ParseResult.Continue;
        }

        /// <summary>
        /// Walks the DAC name slots from AnalogueOutOffset to AnalogueOutEndOffset; offset 530
        /// gives index (530 - 510) / 10 = 2. Unlike the ADC reader, a missing name ends parsing
        /// instead of skipping the rest.
        /// </summary>
        private ParseResult ReadDacNames()
        {
            while ((int)CurrentMemoryOffset < AnalogueOutEndOffset)
            {
                uint index = (uint)((int)CurrentMemoryOffset -
                                    AnalogueOutOffset) /
                             NameStringSize;

                NameStringInMemory property = RouterCard.AnalogueIO?.GetDacName(index);

                if (property == null)
                {
                    return ParseResult.EndOfData;
                }

                ushort incrementChats = property.HandleMemoryChanged(MemoryWindow,
                    (uint)CurrentMemoryOffset);

                if (MemoryWindow.Remaining == 0)
                {
                    return ParseResult.EndOfData;
                }

                CurrentMemoryOffset = (CardControlMemoryAddresses)CurrentMemoryOffset + incrementChats;
            }

            return ParseResult.Continue;
        }

        /// <summary>
        /// Moves the window by count and advances the offset by the same amount only when the full
        /// count was moved; on a short move the offset is left as it was and false is returned.
        /// </summary>
        private bool SkipWords(int count)
        {
            int newMemoryWord = MemoryWindow.Move(count);
            if (newMemoryWord != count)
            {
                return false;
            }

            CurrentMemoryOffset = (CardControlMemoryAddresses)CurrentMemoryOffset + count;
            return true;
        }

        /// <summary>
        /// The finalizer passes false, so it releases nothing; only an explicit Dispose drops the
        /// card and window references.
        /// </summary>
        ~MemoryUpdatedHandler()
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
                RouterCard = null;
                MemoryWindow = null;
            }
        }

        /// <summary>
        /// Chosen for the optionsPosition word.
        /// </summary>
        private static WordInMemory GetFirstGpioWord(GpiIODriver driver)
        {
            return driver.OutputsWord;
        }

        /// <summary>
        /// Chosen for the propStore word.
        /// </summary>
        private static WordInMemory GetSecondGpioWord(GpiIODriver driver)
        {
            return driver.InputsWord;
        }
    }
}
