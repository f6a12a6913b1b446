/*
 * Exchanges a router card's state with a block of card memory by walking word offsets in a fixed
 * order: first the header (rack fields, GPI words, status words, card name), then the words of
 * hosted I/O cards 0 and 1, then ADC names and finally DAC names. Serialize stores the window and
 * start offset. Each step checks the offset against its bounds and advances CurrentMemoryOffset in
 * step with the window, so a call starting at a later offset passes over regions already behind
 * it. A step returns Stop once the window runs out. Per-call state is cleared in a finally block,
 * and Dispose drops the card and window references.
 */
using System;
using PRIRORA.IOCard;
using PRIRORA.IODevice.Memory;
using PRIRORA.RouterCard;
using PRIRORA.UtilsLib;
namespace RouterCard
{
    sealed class RouterCardSerializer : IDisposable
    {
        /// <summary>
        /// These are word offsets bounding the regions: rack fields end at 5, GPI words at 7 and
        /// status words at 13; the name starts at 20 and the header ends at 30. ADC names span 190
        /// to 510 and DAC names 510 to 830, so each region has 320 words, which gives 32 index
        /// slots of NameLength.
        /// </summary>
        private const int RackFieldsEnd = 5;
        private const int GpiWordsEnd = 7;
        private const int StatusWordsEnd = 13;
        private const int NameStart = 20;
        private const int HeaderEnd = 30;
        private const int AdcNamesStart = 190;
        private const int DacNamesStart = 510;
        private const int DacNamesEnd = 830;
        private const int NameLength = 10;

        /// <summary>
        /// Constructor for serialiser object
        /// </summary>
        /// <param name="routerCard"></param>
        public RouterCardSerializer(Card041 routerCard)
        {
            PriroraAssert.Assert(routerCard != null, "routerCard != null");

            RouterCard = routerCard;
        }

        /// <summary>
        /// The serialiser will read from and possibly write to the specified PRIRORA.IODevice.Memory.MemoryWindow
        /// </summary>
        private MemoryWindow MemoryWindow
        {
            get;
            set;
        }

        /// <summary>
        /// routerCard object to read from and possibly write to the memory window.
        /// </summary>
        public Card041 RouterCard
        {
            get;
            set;
        }

        /// <summary>
        /// Stop means the window ran out, or the DAC names ended, and the rest of Serialize is
        /// skipped. Continue passes control to the next region.
        /// </summary>
        private enum StepResult
        {
            Continue,

            Stop
        }

        /// <summary>
        /// Current position in the memory window.
        /// </summary>
        private IconManagerEditorSerializer CurrentMemoryOffset
        {
            get;
            set;
        }

        /// <summary>
        /// Returns null when the card hosts fewer than index+1 cards, and callers treat null as no
        /// card at that position.
        /// </summary>
        private CardDriver GetHostedCard(int index)
        {
            var hostedIoCards = RouterCard.HostedIOCards;

            return hostedIoCards.Length > index ? hostedIoCards[index] : null;
        }

        /// <summary>
        /// Whether the serialiser is currently processing a router card.
        /// </summary>
        private bool IsProcessing
        {
            get;
            set;
        }

        /// <summary>
        /// Exchanges the state of the router card with a block of memory.
        /// </summary>
        /// <param name="memoryWindow">Window on a block of memory</param>
        /// <param name="offset">Memory offset in window to start serialisation.</param>
        /// <returns>false if the router card could not take over the memory window.</returns>
        public bool Serialize(MemoryWindow memoryWindow, IconManagerEditorSerializer offset)
        {
            // A Stop from any step still yields true; only a failed takeover of an inactive card
            // returns false.
            try
            {
                CurrentMemoryOffset = offset;
                MemoryWindow = memoryWindow;

                // IsProcessing is true only for the duration of a call.
                IsProcessing = true;

                // An inactive card is first enabled with this window. On success the window is
                // replaced by one over the whole memory from GetMemory, starting at position 0,
                // and the offset is reset to parentUri. Serialisation therefore restarts at the
                // beginning of the block rather than at the requested offset.
                if (!RouterCard.IsActive)
                {
                    if (!RouterCard.EnableDeploymentAndReplaceBuilder(MemoryWindow))
                        return false;

                    var memory = MemoryWindow.GetMemory();
                    MemoryWindow = new MemoryWindow(memory, 0, (uint)memory.Length);
                    CurrentMemoryOffset = IconManagerEditorSerializer.parentUri;
                }

                if (SerializeHeader() == StepResult.Stop)
                    return true;

                // Card 0 covers offsets up to childLock and card 1 up to sessionCache. When a card
                // is absent, the range up to its end offset is skipped instead.
                if (SerializeCardWords(0, IconManagerEditorSerializer.childLock, IconManagerEditorSerializer.fontInitialized) ==
                    StepResult.Stop)
                    return true;

                if (SerializeCardWords(1, IconManagerEditorSerializer.sessionCache, IconManagerEditorSerializer.cancelLength) ==
                    StepResult.Stop)
                    return true;

                if (SerializeAdcNames() == StepResult.Stop)
                    return true;

                // The DAC step is last, so its result is not checked.
                SerializeDacNames();

                return true;
            }
            finally
            {
                // These are reset in finally so that an exception or early return leaves no window
                // referenced and the next call starts from a fresh offset.
                IsProcessing = false;
                MemoryWindow = null;
                CurrentMemoryOffset = IconManagerEditorSerializer.parentUri;
            }
        }

        private StepResult SerializeHeader()
        {
            // A header already passed returns at once. Otherwise each sub-region loop runs only
            // while the offset is below its bound.
            if ((int)CurrentMemoryOffset >= HeaderEnd)
                return StepResult.Continue;

            while ((int)CurrentMemoryOffset < RackFieldsEnd)
            {
                // RackType and RackId are read at their offsets and then jump to the shared
                // Skip(1) branch, which advances one word. The three skip-only offsets advance
                // without reading, and any other offset below RackFieldsEnd throws.
                switch (CurrentMemoryOffset)
                {
                    case IconManagerEditorSerializer.parentUri:
                        RouterCard.RackType = MemoryWindow.GetCurrent().GetWord();
                        goto case IconManagerEditorSerializer.containerDisposed;

                    case IconManagerEditorSerializer.cancelAvailable:
                        RouterCard.RackId = MemoryWindow.GetCurrent().GetWord();
                        goto case IconManagerEditorSerializer.containerDisposed;

                    default:
                        throw new ApplicationException("Unexpected memory offset");

                    case IconManagerEditorSerializer.containerDisposed:
                    case IconManagerEditorSerializer.sessionPosition:
                    case IconManagerEditorSerializer.generatorInstance:
                        if (!Skip(1))
                            return StepResult.Stop;
                        break;
                }
            }

            while ((int)CurrentMemoryOffset < GpiWordsEnd)
            {
                // Each GPI offset passes the matching word of the GPI driver, and SerializeGpiWord
                // advances the offset itself. An offset other than the two expected ones throws.
                switch (CurrentMemoryOffset)
                {
                    case IconManagerEditorSerializer.valuesPosition:
                        if (
                            SerializeGpiWord(
                                x => x.OutputsWord) !=
                            StepResult.Stop)
                            break;
                        return StepResult.Stop;

                    case IconManagerEditorSerializer.uriCache:
                        if (
                            SerializeGpiWord(
                                x => x.InputsWord) !=
                            StepResult.Stop)
                            break;
                        return StepResult.Stop;

                    default:
                        throw new ApplicationException("Unexpected memory offset");
                }
            }

            if ((int)CurrentMemoryOffset < NameStart)
            {
                // Status words are only read and traced, with some exceptions. An I/O card status
                // sets IsFitted, where non-zero means fitted. Firmware IDs are copied to the
                // router card or to the hosted card when one is present. Offsets that match no
                // case are passed over by the Skip(1) after the switch.
                while ((int)CurrentMemoryOffset < StatusWordsEnd)
                {
                    switch (CurrentMemoryOffset)
                    {
                        case IconManagerEditorSerializer.queryHeader:
                            {
                                var routerCardStatus = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                                        "Got card return status {0}", routerCardStatus);
                                break;
                            }

                        case IconManagerEditorSerializer.userDataSet:
                            {
                                var firmwareVersion = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Got rack firmware Id {0}",
                                                firmwareVersion);
                                RouterCard.FirmwareVersion = firmwareVersion;
                                break;
                            }

                        case IconManagerEditorSerializer.outputList:
                            {
                                var ioCardStatus = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Got I/O card 0 status {0}",
                                                ioCardStatus);
                                var ioCardDriver = GetHostedCard(0);
                                if (ioCardDriver != null)
                                    ioCardDriver.IsFitted = ioCardStatus != 0;
                                break;
                            }

                        case IconManagerEditorSerializer.wrapperPosition:
                            {
                                var firmwareVersion = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Got I/O card 0 firmware Id {0}",
                                                firmwareVersion);
                                var ioCardDriver = GetHostedCard(0);
                                if (ioCardDriver != null)
                                    ioCardDriver.FirmwareVersion = firmwareVersion;
                                break;
                            }

                        case IconManagerEditorSerializer.logMap:
                            {
                                var ioCardStatus = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Got I/O card 1 status {0}",
                                                ioCardStatus);
                                var ioCardDriver = GetHostedCard(1);
                                if (ioCardDriver != null)
                                    ioCardDriver.IsFitted = ioCardStatus != 0;
                                break;
                            }

                        case IconManagerEditorSerializer.childOutput:
                            {
                                var firmwareVersion = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "Got I/O card 1 firmware Id {0}",
                                                firmwareVersion);
                                var ioCardDriver = GetHostedCard(1);
                                if (ioCardDriver != null)
                                    ioCardDriver.FirmwareVersion = firmwareVersion;
                                break;
                            }
                    }

                    if (!Skip(1))
                        return StepResult.Stop;
                }

                // After the status words, the gap up to NameStart is skipped in one move; for
                // example, at offset 13 this moves 7 words.
                if (!Skip(NameStart - (int)CurrentMemoryOffset))
                    return StepResult.Stop;
            }

            // serialise the strings
            if ((int)CurrentMemoryOffset >= NameStart)
            {
                // The name object reads from the current offset and reports how many words it
                // handled, and that count advances the offset. If the window is exhausted, the
                // step returns Stop instead.
                var read = RouterCard.NameInMemory.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                if (MemoryWindow.Remaining == 0)
                    return StepResult.Stop;
                CurrentMemoryOffset += read;
            }
            return StepResult.Continue;
        }

        /// <summary>
        /// Serialises one GPI word of the router card.
        /// </summary>
        /// <param name="wordSelector">Selects the word of the GPI driver.</param>
        /// <returns>Code identifying state.</returns>
        private StepResult SerializeGpiWord(Func<GpiIODriver, WordInMemory> wordSelector)
        {
            // A missing GPI driver or selected word is treated as an unused word and skipped. When
            // the word exists it handles one word, and the offset moves by exactly one.
            var gpiIODriver = RouterCard.GpiIODriver;

            if (gpiIODriver != null)
            {
                var wordInMemory = wordSelector(gpiIODriver);
                if (wordInMemory != null)
                {
                    wordInMemory.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                    if (MemoryWindow.Remaining == 0)
                        return StepResult.Stop;
                    CurrentMemoryOffset += 1;
                    return StepResult.Continue;
                }
            }
            if (!Skip(1))
                return StepResult.Stop;
            return StepResult.Continue;
        }

        /// <summary>
        /// Serialises the words in memory of a hosted I/O card.
        /// </summary>
        /// <param name="cardIndex">Index of the hosted I/O card.</param>
        /// <param name="lastOffset">Last serialization offset of the card's words.</param>
        /// <param name="endOffset">Serialization offset following the card's words.</param>
        /// <returns>Code identifying state.</returns>
        private StepResult SerializeCardWords(int cardIndex, IconManagerEditorSerializer lastOffset, IconManagerEditorSerializer endOffset)
        {
            // With no hosted card, the whole range up to endOffset is skipped in one move, or
            // nothing is skipped if the offset is already at or past it.
            var ioCardDriver = GetHostedCard(cardIndex);
            if (ioCardDriver == null)
            {
                if (CurrentMemoryOffset >= endOffset)
                    return StepResult.Continue;
                var size = (uint)(endOffset - CurrentMemoryOffset);
                if (!Skip((int)size))
                    return StepResult.Stop;
                return StepResult.Continue;
            }

            // With a card, every offset up to and including lastOffset goes to the card's word
            // registered at that offset. If no word is registered there, the window steps over one
            // word.
            while (CurrentMemoryOffset <= lastOffset)
            {
                WordInMemory retVal;

                if (ioCardDriver.WordsInMemory.TryGetValue((uint)CurrentMemoryOffset, out retVal))
                    retVal.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                else
                    MemoryWindow.Move(1);

                // On an exhausted window the offset is not advanced for the word just handled.
                if (MemoryWindow.Remaining == 0)
                    return StepResult.Stop;

                CurrentMemoryOffset++;
            }

            return StepResult.Continue;
        }

        /// <summary>
        /// Serialises the ADC names of the analogue I/O.
        /// </summary>
        private StepResult SerializeAdcNames()
        {
            while ((int)CurrentMemoryOffset < DacNamesStart)
            {
                // The name index comes from the distance into the ADC region; for example, offset
                // 210 gives (210 - 190) / 10 = 2.
                var index = (uint)((int)CurrentMemoryOffset - AdcNamesStart) / NameLength;
                var analogueIO = RouterCard.AnalogueIO;
                var nameInMemory = analogueIO != null ? analogueIO.GetAdcName(index) : null;
                // The first missing ADC name skips the rest of the ADC region in one move, so
                // later ADC names are not visited; for example, at offset 230 this moves 280 words
                // to 510.
                if (nameInMemory == null)
                {
                    var size = DacNamesStart - (int)CurrentMemoryOffset;
                    if (MemoryWindow.Move(size) != size)
                        return StepResult.Stop;
                    CurrentMemoryOffset += size;
                }
                else
                {
                    var read = nameInMemory.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                    if (MemoryWindow.Remaining == 0)
                        return StepResult.Stop;
                    CurrentMemoryOffset += read;
                }
            }
            return StepResult.Continue;
        }

        /// <summary>
        /// Serialises the DAC names of the analogue I/O.
        /// </summary>
        private StepResult SerializeDacNames()
        {
            while ((int)CurrentMemoryOffset < DacNamesEnd)
            {
                // For example, offset 530 gives DAC index (530 - 510) / 10 = 2.
                var index = (uint)((int)CurrentMemoryOffset - DacNamesStart) / NameLength;
                var analogueIO = RouterCard.AnalogueIO;
                var nameInMemory = analogueIO != null ? analogueIO.GetDacName(index) : null;
                // Unlike the ADC step, a missing DAC name stops serialisation without skipping the
                // rest of the region.
                if (nameInMemory == null)
                    return StepResult.Stop;
                var read = nameInMemory.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                if (MemoryWindow.Remaining == 0)
                    return StepResult.Stop;
                CurrentMemoryOffset += read;
            }
            return StepResult.Continue;
        }

        /// <summary>
        /// Move the pointer and subtract that size from the remaining window size.
        /// </summary>
        /// <param name="size">Size to move.</param>
        /// <returns>True if there was enough room to move the pointer a size.
        ///          False if there wasn't and the window is unchanged.</returns>
        private bool Skip(int size)
        {
            // The offset advances only when Move reports the full size, which keeps it in step
            // with the window.
            if (MemoryWindow.Move(size) != size)
                return false;
            CurrentMemoryOffset += size;

            return true;
        }

        /// <summary>
        /// Release local resources When GC called instead of Dispose. 
        /// </summary>
        ~RouterCardSerializer()
        {
            // The finalizer passes false, so it releases nothing; only Dispose clears the
            // references.
            Dispose(false);
        }

        /// <summary>
        /// Release local resources.
        /// </summary>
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
    }
}
