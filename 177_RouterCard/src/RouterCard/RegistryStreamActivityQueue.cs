/*
 * Reads a router card's memory image into its model in sections: rack header, GPI words, status
 * and firmware words, rack name, words of hosted IO cards 0 and 1, then ADC and DAC names.
 * JoinCommand stores the window and starting offset in shared fields and calls the readers in that
 * fixed order. Each reader advances MemoryOffset in step with the window and returns EndOfData
 * once the window is exhausted, which ends the pass. Every reader first checks the offset against
 * its section bounds and passes through when already past it, so a window starting mid-map resumes
 * in the right section.
 */
using System;
using System.Diagnostics;
using PRIRORA.IODevice.Memory;
using PRIRORA.IOCard;
using PRIRORA.RouterCard;
using PRIRORA.TalbeVik.Diagnostics;
using PRIRORA.UtilsLib;


namespace RouterCard
{
    internal sealed class RegistryStreamActivityQueue : IDisposable
    {
        /// <summary>
        /// Section bounds as memory offsets; each End is exclusive and compared against (int)
        /// MemoryOffset. ADC and DAC names each span 320 offsets, which is 32 names of NameLength
        /// 10.
        /// </summary>
        private const int  RackHeaderEnd  = 5;
        private const int  GpiEnd         = 7;
        private const int  CardStatusEnd  = 13;
        private const int  HeaderEnd      = 20;
        private const int  NameEnd        = 30;
        private const int  AdcNamesStart  = 190;
        private const int  AdcNamesEnd    = 510;
        private const int  DacNamesStart  = 510;
        private const int  DacNamesEnd    = 830;
        private const uint NameLength     = 10;

        /// <summary>
        /// These fields are shared by all readers during one JoinCommand and reset in its finally
        /// block.
        /// </summary>
        private Card041           _routerCard;
        private MemoryWindow      _memoryWindow;
        private VectorDictionaryActivityQueue  _memoryOffset;
        /// <summary>
        /// True only while JoinCommand runs; set at entry and cleared in finally.
        /// </summary>
        private bool              _isProcessing;



        //----------------------------------------------------------------------
        private enum ReadResult
        {
            Continue,
            EndOfData
        }



        //----------------------------------------------------------------------
        public RegistryStreamActivityQueue(Card041 routerCard)
        {
            PriroraAssert.Assert(routerCard != null, "routerCard != null");

            RouterCard = routerCard;
        }




        //----------------------------------------------------------------------
        public Card041 RouterCard
        {
            get
            {
                return _routerCard;
            }
            set
            {
                _routerCard = value;
            }
        }



        //----------------------------------------------------------------------
        private MemoryWindow MemoryWindow
        {
            get
            {
                return _memoryWindow;
            }
            set
            {
                _memoryWindow = value;
            }
        }



        //----------------------------------------------------------------------
        private VectorDictionaryActivityQueue MemoryOffset
        {
            get
            {
                return _memoryOffset;
            }
            set
            {
                _memoryOffset = value;
            }
        }



        //----------------------------------------------------------------------
        private CardDriver GetHostedCard(int index)
        {
            var ios = RouterCard.HostedIOCards;

            // Returns null when fewer cards are hosted than the index asks for, so callers skip
            // updates for absent cards.
            return ios.Length > index ? ios[index] : null;
        }



        //----------------------------------------------------------------------
        private bool IsProcessing
        {
            get
            {
                return _isProcessing;
            }
            set
            {
                _isProcessing = value;
            }
        }



        //----------------------------------------------------------------------
        public bool JoinCommand(MemoryWindow window,
                                VectorDictionaryActivityQueue startOffset)
        {
            try
            {
                MemoryOffset = startOffset;

                MemoryWindow = window;

                IsProcessing = true;

                // An inactive card is asked to fill the window; if that fails the method returns
                // false, its only false result.
                if (!RouterCard.IsActive)
                {
                    if (!RouterCard.DetachComponentAndFindStore( MemoryWindow ))
                    {
                        return false;
                    }

                    // The caller's window and offset are replaced by a window over the whole
                    // returned buffer and the queryHeader offset, so on this path the caller's
                    // start offset is not used.
                    var buffer = MemoryWindow.GetMemory();

                    MemoryWindow = new MemoryWindow(buffer, 0, (uint) buffer.Length);

                    MemoryOffset = VectorDictionaryActivityQueue.queryHeader;
                }

                // rack type and id, GPI words, card status and rack name
                if (ReadHeader()
              == ReadResult.EndOfData)
                {
                    // Running out of data is a normal end: every EndOfData exit still returns
                    // true.
                    return true;
                }

                // IO card 1 words
                if (ReadCardWords(0,
                                  VectorDictionaryActivityQueue.lockLength,
                                  VectorDictionaryActivityQueue.variableMap)
              == ReadResult.EndOfData)
                {
                    return true;
                }

                // IO card 2 words
                if (ReadCardWords(1,
                                  VectorDictionaryActivityQueue.parentReason,
                                  VectorDictionaryActivityQueue.addressHeader)
              == ReadResult.EndOfData)
                {
                    return true;
                }

                // ADC names
                if (ReadAdcNames()
              == ReadResult.EndOfData)
                {
                    return true;
                }

                // DAC names
                ReadDacNames();

                // The result of ReadDacNames is not consulted; once the card is active the call
                // reports true however much was read.
                return true;
            }
            finally
            {
                // Reset even when a reader throws, so the next call starts with no window and the
                // queryHeader offset.
                IsProcessing = false;

                MemoryWindow = null;

                MemoryOffset = VectorDictionaryActivityQueue.queryHeader;
            }
        }



        //----------------------------------------------------------------------
        private ReadResult ReadHeader()
        {
            // Offsets at or past NameEnd (30) belong to later sections, so the header readers are
            // passed over entirely.
            if ((int) MemoryOffset >= NameEnd)
            {
                return ReadResult.Continue;
            }

            // Each rack header offset holds one word: two are stored on the card, three are known
            // but ignored, and any other value throws. Skip(1) after every case keeps window and
            // offset in step.
            while ((int) MemoryOffset < RackHeaderEnd)
            {
                switch (MemoryOffset)
                {
                    case VectorDictionaryActivityQueue.queryHeader:
                        RouterCard.RackType = MemoryWindow.GetCurrent().GetWord();
                        break;

                    case VectorDictionaryActivityQueue.currentKeywords:
                        RouterCard.RackId = MemoryWindow.GetCurrent().GetWord();
                        break;

                    case VectorDictionaryActivityQueue.firstUserData:
                    case VectorDictionaryActivityQueue.timerMap:
                    case VectorDictionaryActivityQueue.nodeLength:
                        break;

                    default:
                        throw new ApplicationException("Unexpected memory offset");
                }

                if (!Skip( 1 ))
                {
                    return ReadResult.EndOfData;
                }
            }

            // GPI offsets below GpiEnd (7) go through ReadGpiWord, which advances the offset
            // itself, so no Skip follows here.
            while ((int) MemoryOffset < GpiEnd)
            {
                switch (MemoryOffset)
                {
                    case VectorDictionaryActivityQueue.nextReason:
                        if (ReadGpiWord(gpiIoDriver => gpiIoDriver.OutputsWord) != ReadResult.Continue)
                        {
                            return ReadResult.EndOfData;
                        }
                        break;

                    case VectorDictionaryActivityQueue.parentQuery:
                        if (ReadGpiWord(gpiIoDriver => gpiIoDriver.InputsWord) != ReadResult.Continue)
                        {
                            return ReadResult.EndOfData;
                        }
                        break;

                    default:
                        throw new ApplicationException("Unexpected memory offset");
                }
            }

            // Offsets from GpiEnd up to HeaderEnd (20) hold status and firmware words; a window
            // starting at 20 or later goes straight to the rack name.
            if ((int) MemoryOffset < HeaderEnd)
            {
                while ((int) MemoryOffset < CardStatusEnd)
                {
                    // Offsets with no matching case are passed over by the Skip(1) below without
                    // being used.
                    switch (MemoryOffset)
                    {
                        case VectorDictionaryActivityQueue.previousOutput:
                            {
                                var status = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got card return status {0}", status);
                            }
                            break;

                        case VectorDictionaryActivityQueue.namesSet:
                            {
                                var firmwareId = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got rack firmware Id {0}", firmwareId);
                                RouterCard.FirmwareVersion = firmwareId;
                            }
                            break;

                        case VectorDictionaryActivityQueue.outputID:
                            {
                                var status = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 0 status {0}", status);

                                var ioCard = GetHostedCard(0);

                                if (ioCard != null)
                                {
                                    // A zero status marks the hosted card as not fitted, any
                                    // non-zero status as fitted.
                                    ioCard.IsFitted = status != 0;
                                }
                            }
                            break;

                        case VectorDictionaryActivityQueue.childNode:
                            {
                                var firmwareId = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 0 firmware Id {0}", firmwareId);

                                var ioCard = GetHostedCard(0);

                                if (ioCard != null)
                                {
                                    ioCard.FirmwareVersion = firmwareId;
                                }
                            }
                            break;

                        case VectorDictionaryActivityQueue.categoryHeader:
                            {
                                var status = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 1 status {0}", status);

                                var ioCard = GetHostedCard(1);

                                if (ioCard != null)
                                {
                                    ioCard.IsFitted = status != 0;
                                }
                            }
                            break;

                        case VectorDictionaryActivityQueue.lastCancel:
                            {
                                var firmwareId = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 1 firmware Id {0}", firmwareId);

                                var ioCard = GetHostedCard(1);

                                if (ioCard != null)
                                {
                                    ioCard.FirmwareVersion = firmwareId;
                                }
                            }
                            break;
                    }

                    if (!Skip( 1 ))
                    {
                        return ReadResult.EndOfData;
                    }
                }

                // skip over the unused remainder of the header
                if (!Skip( HeaderEnd - (int) MemoryOffset ))
                {
                    return ReadResult.EndOfData;
                }
            }

            // The rack name starts at HeaderEnd; its handler returns how many offsets it consumed,
            // e.g. a size of 10 read from offset 20 moves MemoryOffset to 30, which is NameEnd.
            if ((int) MemoryOffset >= HeaderEnd)
            {
                var size = RouterCard.NameInMemory.HandleMemoryChanged(MemoryWindow, (uint) MemoryOffset);

                // Remaining is checked before the offset is updated, so when the data ends inside
                // the name the pass stops with the offset not advanced; the other readers follow
                // the same order.
                if (MemoryWindow.Remaining == 0)
                {
                    return ReadResult.EndOfData;
                }

                MemoryOffset += size;
            }

            return ReadResult.Continue;
        }



        //----------------------------------------------------------------------
        private ReadResult ReadGpiWord(Func<GpiIODriver, WordInMemory> getWord)
        {
            var gpiIo = RouterCard.GpiIODriver;

            // When the GPI driver or the requested word is missing, the offset is passed over with
            // Skip(1) so the GPI loop still reaches GpiEnd.
            if (gpiIo != null)
            {
                var word = getWord( gpiIo );
                if (word != null)
                {
                    word.HandleMemoryChanged( MemoryWindow, (uint) MemoryOffset );

                    if (MemoryWindow.Remaining == 0)
                    {
                        return ReadResult.EndOfData;
                    }

                    // Only the offset is incremented here; the window position is whatever
                    // HandleMemoryChanged left it at.
                    ++MemoryOffset;

                    return ReadResult.Continue;
                }
            }

            if (!Skip( 1 ))
            {
                return ReadResult.EndOfData;
            }

            return ReadResult.Continue;
        }



        //----------------------------------------------------------------------
        private ReadResult ReadCardWords(int index,
                                         VectorDictionaryActivityQueue last,
                                         VectorDictionaryActivityQueue first)
        {
            // Same bounds check as GetHostedCard: an index beyond HostedIOCards means no card.
            CardDriver ioCard = RouterCard.HostedIOCards.Length > index ? RouterCard.HostedIOCards[index] : null;

            if (ioCard == null)
            {
                // With no card, the reader jumps to first only while the offset is still below it;
                // otherwise it returns Continue without moving.
                if ((int) MemoryOffset < (int) first && !Skip((int) first - (int) MemoryOffset ))
                {
                    return ReadResult.EndOfData;
                }
            }
            else
            {
                // With a card, every offset up to and including last is visited: known words go to
                // the card's handler and unknown offsets move the window by one, keeping window
                // and offset aligned.
                while (MemoryOffset <= last )
                {
                    WordInMemory wordInMemory;
                    if (ioCard.WordsInMemory.TryGetValue((uint) MemoryOffset, out wordInMemory))
                    {
                        wordInMemory.HandleMemoryChanged(MemoryWindow, (uint) MemoryOffset);
                    }
                    else
                    {
                        MemoryWindow.Move(1);
                    }
                    if (MemoryWindow.Remaining == 0)
                    {
                        return ReadResult.EndOfData;
                    }
                    ++MemoryOffset ;
                }
            }

            return ReadResult.Continue;
        }



        //----------------------------------------------------------------------
        private ReadResult ReadAdcNames()
        {
            while ((int) MemoryOffset < AdcNamesEnd)
            {
                // Name index from the offset: offset 210 gives (210 - 190) / 10 = 2, and offset
                // 215 also gives 2 because the uint division truncates.
                var idx = (uint) ((int) MemoryOffset - AdcNamesStart)/NameLength;

                var nameStringInMemory = RouterCard.AnalogueIO?.GetAdcName( idx );

                // With no analogue IO or no name at this index, the rest of the ADC range is
                // skipped in one move, 320 offsets when starting from 190; a short move ends the
                // pass.
                if (nameStringInMemory == null)
                {
                    var size = AdcNamesEnd - (int) MemoryOffset;

                    if (MemoryWindow.Move(size) != size)
                    {
                        return ReadResult.EndOfData;
                    }

                    MemoryOffset += size;
                }
                else
                {
                    var size = nameStringInMemory.HandleMemoryChanged(MemoryWindow, (uint) MemoryOffset);

                    if (MemoryWindow.Remaining == 0)
                    {
                        return ReadResult.EndOfData;
                    }

                    MemoryOffset += size;
                }
            }

            return ReadResult.Continue;
        }



        //----------------------------------------------------------------------
        private ReadResult ReadDacNames()
        {
            while ((int) MemoryOffset < DacNamesEnd)
            {
                // Same index rule as the ADC names: offset 530 gives (530 - 510) / 10 = 2.
                var idx = (uint) ((int) MemoryOffset - DacNamesStart)/NameLength;

                var nameStringInMemory = RouterCard.AnalogueIO?.GetDacName( idx );

                // Unlike the ADC reader, a missing DAC name ends the pass instead of skipping the
                // rest of the range.
                if (nameStringInMemory == null)
                {
                    return ReadResult.EndOfData;
                }

                var size = nameStringInMemory.HandleMemoryChanged(MemoryWindow, (uint) MemoryOffset);

                if (MemoryWindow.Remaining == 0)
                {
                    return ReadResult.EndOfData;
                }

                MemoryOffset += size;
            }

            return ReadResult.Continue;
        }


        //----------------------------------------------------------------------
        private bool Skip(int size)
        {
            // Fails when the window moves fewer than size offsets; MemoryOffset is then left
            // unchanged.
            if (MemoryWindow.Move(size) != size)
            {
                return false;
            }

            MemoryOffset += size;

            return true;
        }



        //----------------------------------------------------------------------
        ~RegistryStreamActivityQueue()
        {
            // The finalizer passes false, so only Dispose clears the references.
            Cleanup( false );
        }



        //----------------------------------------------------------------------
        public void Dispose()
        {
            Cleanup( true );

            GC.SuppressFinalize( this );
        }



        //----------------------------------------------------------------------
        private void Cleanup(bool disposing)
        {
            // References are cleared only when disposing; MemoryOffset is left as it is.
            if (disposing)
            {
                RouterCard = null;
                MemoryWindow = null;
            }
        }
    }
}
