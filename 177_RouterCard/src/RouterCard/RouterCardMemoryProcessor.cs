/*
 * Parses a window of router card memory, section by section, into properties of the card, its GPI
 * driver, its hosted I/O cards and its analogue ADC and DAC names. ProcessMemoryWindow stores the
 * window and a starting offset in fields, then runs the handlers in a fixed order: header, I/O
 * card 0, I/O card 1, ADC names, DAC names. Each handler reads the shared offset and consumes
 * words, keeping the offset in step with the window, and returns Corrupt when the window runs
 * short, which stops the pass. Sections already behind the starting offset are skipped, so a
 * window can begin part way through memory.
 */
using System;
using System.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.IOCard;
using PRIRORA.RouterCard;
using PRIRORA.UtilsLib;

namespace RouterCard
{
    internal sealed class RouterCardMemoryProcessor : IDisposable
    {
        /// <summary>
        /// These are offsets bounding the header sections. General words lie below 5, GPI words at
        /// 5 and 6, and status words from 7 to 12. Reserved words run from 13 to 19, and the card
        /// name starts at 20, with the header ending at 30.
        /// </summary>
        private const int GeneralSectionEnd = 5;
        private const int GpiSectionEnd = 7;
        private const int StatusSectionEnd = 13;
        private const int NameSectionStart = 20;
        private const int HeaderEnd = 30;
        /// <summary>
        /// ADC names occupy offsets 190 to 509 and DAC names 510 to 829, each NameSize offsets
        /// long, which leaves room for 32 names of each kind.
        /// </summary>
        private const int AdcNamesStart = 190;
        private const int DacNamesStart = 510;
        private const int DacNamesEnd = 830;
        private const int NameSize = 10;

        private Card041 m_RouterCard;
        /// <summary>
        /// The window and the current offset are meaningful only during ProcessMemoryWindow and are
        /// reset when it returns.
        /// </summary>
        private MemoryWindow m_MemoryWindow;
        private DeviceDriveConverter m_CurrentMemoryOffset;
        private bool m_IsProcessing;

        public RouterCardMemoryProcessor(Card041 routerCard)
        {
            PriroraAssert.Assert(routerCard != null, "routerCard != null");
            RouterCard = routerCard;
        }
        public Card041 RouterCard
        {
            get { return m_RouterCard; }
            set { m_RouterCard = value; }
        }
        private MemoryWindow MemoryWindow
        {
            get { return m_MemoryWindow; }
            set { m_MemoryWindow = value; }
        }
        private DeviceDriveConverter CurrentMemoryOffset
        {
            get { return m_CurrentMemoryOffset; }
            set { m_CurrentMemoryOffset = value; }
        }

        /// <summary>
        /// Returns null when the card hosts fewer than index + 1 I/O cards, and callers treat that
        /// slot as having nothing to update.
        /// </summary>
        private CardDriver GetIoCard(int index)
        {
            var ioCards = RouterCard.HostedIOCards;
            return ioCards.Length > index ? ioCards[index] : null;
        }

        private bool IsProcessing
        {
            get { return m_IsProcessing; }
            set { m_IsProcessing = value; }
        }

        /// <summary>
        /// Returns false only when an inactive card cannot be opened by OpenViewAndAddCommand.
        /// Every other path returns true, including a section reporting Corrupt, which simply stops
        /// the pass at that section.
        /// </summary>
        public bool ProcessMemoryWindow(MemoryWindow memoryWindow, DeviceDriveConverter offset)
        {
            try
            {
                CurrentMemoryOffset = offset;
                MemoryWindow = memoryWindow;
                IsProcessing = true;

                // An inactive card is opened first. The pass then restarts on the card's whole
                // memory from position 0, with the offset set to nameToken, and the window and
                // offset passed in are no longer used.
                if (!RouterCard.IsActive)
                {
                    if (!RouterCard.OpenViewAndAddCommand(MemoryWindow))
                    {
                        return false;
                    }
                    // Reset memory window for new card to process
                    var memory = MemoryWindow.GetMemory();
                    MemoryWindow = new MemoryWindow(memory, 0, (uint)memory.Length);
                    CurrentMemoryOffset = DeviceDriveConverter.nameToken;
                }

                // General, GPI, card status and card name
                if (ProcessHeader() == ProcessMemoryStatus.Corrupt)
                {
                    // A corrupt section ends the pass, and the later sections are not attempted.
                    return true;
                }

                // IO cards
                if (ProcessIoCardMemory(0, DeviceDriveConverter.windowCollection, DeviceDriveConverter.generatorList) == ProcessMemoryStatus.Corrupt)
                {
                    return true;
                }
                if (ProcessIoCardMemory(1, DeviceDriveConverter.managerList, DeviceDriveConverter.uriInitialized) == ProcessMemoryStatus.Corrupt)
                {
                    return true;
                }

                // Analogue I/O
                if (ProcessAdcNames() == ProcessMemoryStatus.Corrupt)
                {
                    return true;
                }
                // DAC names are the last section, so their status does not change the result.
                ProcessDacNames();


                return true;
            }
            finally
            {
                // Clearing the window and resetting the offset stops a later call from reading
                // stale state, and IsProcessing is true only while a call is in progress.
                IsProcessing = false;
                MemoryWindow = null;
                CurrentMemoryOffset = DeviceDriveConverter.nameToken;
            }
        }



        /// <summary>
        /// Process General, GPI, status and name sections of route card memory.
        /// </summary>
        private ProcessMemoryStatus ProcessHeader()
        {
            // The whole header is skipped when the pass starts at or past offset 30. Each inner
            // section likewise runs only for the part of its range at or after the current offset.
            if ((int)CurrentMemoryOffset < HeaderEnd)
            {
                // General section
                while ((int)CurrentMemoryOffset < GeneralSectionEnd)
                {
                    switch (CurrentMemoryOffset)
                    {
                        // Words at nameToken and reasonCount are read into RackType and RackId,
                        // and each then jumps to the shared case that advances one word. The other
                        // general words are skipped unread.
                        case DeviceDriveConverter.nameToken:
                            RouterCard.RackType = MemoryWindow.GetCurrent().GetWord();
                            goto case DeviceDriveConverter.syncObjectLength;

                        case DeviceDriveConverter.reasonCount:
                            RouterCard.RackId = MemoryWindow.GetCurrent().GetWord();
                            goto case DeviceDriveConverter.syncObjectLength;

                        case DeviceDriveConverter.syncObjectLength:
                        case DeviceDriveConverter.activeKeywords:
                        case DeviceDriveConverter.activeNames:
                            if (!UpdateMemoryWindow(1))
                            {
                                return ProcessMemoryStatus.Corrupt;
                            }
                            continue;

                        default:
                            // An offset below 5 that no case names throws instead of returning
                            // Corrupt, so the pass ends with an exception; the finally block still
                            // runs.
                            throw new ApplicationException("Unexpected memory offset");
                    }
                }

                // GPI section
                while ((int)CurrentMemoryOffset < GpiSectionEnd)
                {
                    switch (CurrentMemoryOffset)
                    {
                        // The word at colorEnabled feeds the GPI driver's outputs word and the
                        // word at reasonInstance its inputs word. ProcessGpiWord advances the
                        // offset in both cases.
                        case DeviceDriveConverter.colorEnabled:
                            if (ProcessGpiWord(gpiDriver => gpiDriver.OutputsWord) != ProcessMemoryStatus.Done)
                            {
                                return ProcessMemoryStatus.Corrupt;
                            }
                            continue;

                        case DeviceDriveConverter.reasonInstance:
                            if (ProcessGpiWord(gpiDriver => gpiDriver.InputsWord) != ProcessMemoryStatus.Done)
                            {
                                return ProcessMemoryStatus.Corrupt;
                            }
                            continue;

                        default:
                            throw new ApplicationException("Unexpected memory offset");
                    }
                }

                // Status section
                if ((int)CurrentMemoryOffset < NameSectionStart)
                {
                    // Each named status word is read, traced and stored on the card or on an I/O
                    // card. Words without a case are not read. Every word, read or not, is passed
                    // with the single-word advance after the switch.
                    while ((int)CurrentMemoryOffset < StatusSectionEnd)
                    {
                        switch (CurrentMemoryOffset)
                        {
                            case DeviceDriveConverter.keywords:
                            {
                                // This return status is only traced; of the rack-level status
                                // words, only the firmware Id is stored on the card.
                                var returnStatus = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got card return status {0}", returnStatus);
                                break;
                            }
                            case DeviceDriveConverter.firstId:
                            {
                                var rackFirmware = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got rack firmware Id {0}", rackFirmware);
                                RouterCard.FirmwareVersion = rackFirmware;
                                break;
                            }
                            case DeviceDriveConverter.parentData:
                            {
                                var cardStatus = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 0 status {0}", cardStatus);
                                var ioCard = GetIoCard(0);
                                if (ioCard != null)
                                {
                                    // A nonzero status word marks the I/O card as fitted, and zero
                                    // marks it as not fitted.
                                    ioCard.IsFitted = cardStatus != 0;
                                }
                                break;
                            }
                            case DeviceDriveConverter.wrapperCache:
                            {
                                var cardFirmware = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 0 firmware Id {0}", cardFirmware);
                                var ioCard = GetIoCard(0);
                                if (ioCard != null)
                                {
                                    ioCard.FirmwareVersion = cardFirmware;
                                }
                                break;
                            }
                            case DeviceDriveConverter.handlerAvailable:
                            {
                                var cardStatus = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 1 status {0}", cardStatus);
                                var ioCard = GetIoCard(1);
                                if (ioCard != null)
                                {
                                    ioCard.IsFitted = cardStatus != 0;
                                }
                                break;
                            }
                            case DeviceDriveConverter.wrapperLength:
                            {
                                var cardFirmware = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 1 firmware Id {0}", cardFirmware);
                                var ioCard = GetIoCard(1);
                                if (ioCard != null)
                                {
                                    ioCard.FirmwareVersion = cardFirmware;
                                }
                                break;
                            }
                        }

                        if (!UpdateMemoryWindow(1))
                        {
                            return ProcessMemoryStatus.Corrupt;
                        }
                    }

                    // Move past reserved words
                    if (!UpdateMemoryWindow(NameSectionStart - (int)CurrentMemoryOffset))
                    {
                        // Getting here means the reserved skip could not move the full distance,
                        // for example 7 words from offset 13 to 20, so the window ended inside the
                        // reserved words.
                        return ProcessMemoryStatus.Corrupt;
                    }
                }

                // Card name
                if ((int)CurrentMemoryOffset >= NameSectionStart)
                {
                    // The card name block parses from the current offset and returns how many
                    // offsets it covered, and that count is added to the offset. A window left
                    // empty after the name counts as Corrupt.
                    var nameLength =
                        ((BlockOfMemory)RouterCard.NameInMemory).HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                    if (MemoryWindow.Remaining == 0)
                    {
                        return ProcessMemoryStatus.Corrupt;
                    }
                    CurrentMemoryOffset += nameLength;
                }
            }

            return ProcessMemoryStatus.Done;
        }



        /// <summary>
        /// Process one GPI word of memory.
        /// </summary>
        private ProcessMemoryStatus ProcessGpiWord(Func<PRIRORA.RouterCard.GpiIODriver, WordInMemory> getWord)
        {
            // When there is no GPI driver, or the selected word is null, the word is skipped with
            // a single-word advance instead of being parsed, so the offset stays in step either
            // way.
            var gpiCard = RouterCard.GpiIODriver;
            if (gpiCard != null)
            {
                var word = getWord(gpiCard);
                if (word != null)
                {
                    // After HandleMemoryChanged the offset rises by one with no Move of its own
                    // here, and a window left empty at this point returns Corrupt.
                    word.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                    if (MemoryWindow.Remaining == 0)
                    {
                        // Memory stream corrupt word
                        return ProcessMemoryStatus.Corrupt;
                    }
                    CurrentMemoryOffset++;
                    return ProcessMemoryStatus.Done;
                }
            }
            
            // Word NOT processed
            return UpdateMemoryWindow(1) ? ProcessMemoryStatus.Done : ProcessMemoryStatus.Corrupt;
        }

        /// <summary>
        /// When a card is in the slot, each offset up to and including lastOffset is either handed
        /// to the word registered at that offset or skipped by one. An empty slot jumps straight to
        /// endOffset, or does nothing if the offset is already there.
        /// </summary>
        private ProcessMemoryStatus ProcessIoCardMemory(int index, DeviceDriveConverter lastOffset, DeviceDriveConverter endOffset)
        {
            var ioCard = GetIoCard(index);

            if (ioCard == null)
            {
                // Move past memory of a missing card
                return CurrentMemoryOffset >= endOffset || UpdateMemoryWindow(endOffset - CurrentMemoryOffset)
                    ? ProcessMemoryStatus.Done
                    : ProcessMemoryStatus.Corrupt;
            }

            while (CurrentMemoryOffset <= lastOffset)
            {
                WordInMemory wordInMemory;
                // Words are looked up by their offset, so a card needs entries only for the
                // offsets it uses.
                if (ioCard.WordsInMemory.TryGetValue((uint)CurrentMemoryOffset, out wordInMemory))
                {
                    wordInMemory.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                }
                else
                {
                    MemoryWindow.Move(1);
                }
                // This check runs after every offset, skipped ones included, so running out of
                // window anywhere in the card's range returns Corrupt.
                if (MemoryWindow.Remaining == 0)
                {
                    return ProcessMemoryStatus.Corrupt;
                }
                CurrentMemoryOffset++;
            }

            return ProcessMemoryStatus.Done;
        }

        /// <summary>
        /// Process ADC part of memory.
        /// </summary>
        private ProcessMemoryStatus ProcessAdcNames()
        {
            while ((int)CurrentMemoryOffset < DacNamesStart)
            {
                // Each ADC name spans 10 offsets, so offset 215 gives index (215 - 190) / 10 = 2.
                // An offset part way through a name maps to that name.
                var adcIndex = (uint)((int)CurrentMemoryOffset - AdcNamesStart) / NameSize;

                // May or may not have an abalogue object
                var adc = RouterCard.AnalogueIO?.GetAdcName(adcIndex);

                // With no analogue object, or no name at this index, the rest of the ADC range up
                // to offset 510 is skipped at once. A window too short for that skip is Corrupt.
                if (adc == null)
                {
                    // Move past vacant bytes
                    var remainingSize = DacNamesStart - (int)CurrentMemoryOffset;
                    // Validate memory stream
                    if (MemoryWindow.Move(remainingSize) != remainingSize)
                    {
                        return ProcessMemoryStatus.Corrupt;
                    }
                    CurrentMemoryOffset += remainingSize;
                }
                else
                {
                    // Continuous
                    var incremented = adc.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                    if (MemoryWindow.Remaining == 0)
                    {
                        // Memory stream corrupt
                        return ProcessMemoryStatus.Corrupt;
                    }
                    // The offset grows by the count the name returns, and the next index is worked
                    // out again from the new offset.
                    CurrentMemoryOffset += incremented;
                }
            }

            return ProcessMemoryStatus.Done;
        }

        /// <summary>
        /// Process DAC part of memory.
        /// </summary>
        /// <returns>Done if whole window processed, Corrupt if corrupt memory.</returns>
        private ProcessMemoryStatus ProcessDacNames()
        {
            while ((int)CurrentMemoryOffset < DacNamesEnd)
            {
                // Offset 530 gives DAC index (530 - 510) / 10 = 2.
                var dacIndex = (uint)((int)CurrentMemoryOffset - DacNamesStart) / NameSize;

                // May or may not have an abalogue object
                var dac = RouterCard.AnalogueIO?.GetDacName(dacIndex);

                // Unlike the ADC section, a missing analogue object or DAC name ends this section
                // as Corrupt instead of skipping the vacant range.
                if (dac == null)
                {
                    return ProcessMemoryStatus.Corrupt;
                }

                var incremented = dac.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                if (MemoryWindow.Remaining == 0)
                {
                    // Memory stream corrupt
                    return ProcessMemoryStatus.Corrupt;
                }
                CurrentMemoryOffset += incremented;
            }

            return ProcessMemoryStatus.Done;
        }

        /// <summary>
        /// Moves the window and the offset together. If Move reports fewer positions than asked,
        /// the offset is left unchanged and false reports a short window.
        /// </summary>
        private bool UpdateMemoryWindow(int unprocessedMemorySize)
        {
            if (MemoryWindow.Move(unprocessedMemorySize) != unprocessedMemorySize)
            {
                return false;
            }
            CurrentMemoryOffset += unprocessedMemorySize;
            return true;
        }

        #region IDisposable interface

        ~RouterCardMemoryProcessor()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only managed references are cleared, so the finalizer path does nothing.
        /// </summary>
        private void Dispose(bool isDisposing)
        {
            if (isDisposing)
            {
                // Dispose managed resources
                RouterCard = null;
                MemoryWindow = null;
            }
        }

        /// <summary>
        /// Done lets the caller go on to the next section, and Corrupt ends the pass.
        /// </summary>
        private enum ProcessMemoryStatus
        {
            Done,
            Corrupt
        }
        #endregion
    }
}
