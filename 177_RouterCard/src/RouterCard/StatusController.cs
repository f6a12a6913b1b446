/*
 * Decodes a status message from a memory window into the router card, its hosted I/O cards, its
 * GPI words and its analogue channel names. ProcessStatusMessage stores the window and the start
 * offset, then runs the rack, I/O card, ADC name and DAC name stages in that order. Each stage
 * moves CurrentMemoryOffset in step with the window and returns Done when the window runs out,
 * which ends the whole message. If the card is not active, CleanDomainAndPublishAssistant must
 * succeed first, and decoding then restarts at the beginning of a new window over that memory. The
 * window and offset are reset whatever the outcome.
 */
using System;
using System.Diagnostics;
using PRIRORA.IODevice.Memory;
using PRIRORA.RouterCard;
using IOCard = PRIRORA.IOCard;
using UtilsLib = PRIRORA.UtilsLib;

namespace RouterCard
{
    internal sealed class StatusController : IDisposable
	{
        /// <summary>
        /// Offsets are word positions in the status layout. The rack header ends at 5, the GPI
        /// words at 7 and the status words at 13, and the rack name spans 20 to 30. ADC names run
        /// from 190 and DAC names from 510 to 830, at NameStride words each, giving (510-190)/10 =
        /// 32 ADC slots and (830-510)/10 = 32 DAC slots.
        /// </summary>
        private const PaneOptionsConditionSet RackHeaderEnd = (PaneOptionsConditionSet)5;
        private const PaneOptionsConditionSet GpiWordsEnd = (PaneOptionsConditionSet)7;
        private const PaneOptionsConditionSet StatusWordsEnd = (PaneOptionsConditionSet)13;
        private const PaneOptionsConditionSet RackNameOffset = (PaneOptionsConditionSet)20;
        private const PaneOptionsConditionSet RackNameEnd = (PaneOptionsConditionSet)30;
        private const PaneOptionsConditionSet AdcNamesOffset = (PaneOptionsConditionSet)190;
        private const PaneOptionsConditionSet DacNamesOffset = (PaneOptionsConditionSet)510;
        private const PaneOptionsConditionSet DacNamesEnd = (PaneOptionsConditionSet)830;
        private const uint NameStride = 10;

        #region Constructors

		/// <summary>
		/// Initializes a new instance of the StatusController class.
		/// </summary>
        public StatusController(Card041 routerCard)
		{
			// Every stage dereferences RouterCard, so a null card is rejected at construction.
			UtilsLib.PriroraAssert.Assert(routerCard != null, "routerCard != null");
			RouterCard = routerCard;
		}

		#endregion

		public Card041 RouterCard { get; set; }

		#region Member variables

		/// <summary>
		/// Holds a window only while a message is being processed and is null at all other times.
		/// </summary>
		MemoryWindow MemoryWindow { get; set; }

		PaneOptionsConditionSet CurrentMemoryOffset { get; set; }

		#endregion

		#region CardDriver find

        /// <summary>
        /// Returns the driver of the specified I/O card or null if it is not available
        /// </summary>
        /// <param name="index">I/O card index within the rack</param>
        private IOCard.CardDriver GetHostedCard(int index)
        {
            // An index beyond the array returns null instead of throwing, but a negative index
            // still throws because Length > -1 is always true.
            IOCard.CardDriver[] cards = RouterCard.HostedIOCards;
            
            return
                cards.Length > index
                    ? cards[index]
                    : null;
        }
        #endregion

        #region Process Status Message

        bool IsProcessing { get; set; }

		public bool ProcessStatusMessage(MemoryWindow memoryWindow,
			PaneOptionsConditionSet startOffset)
		{
			try
			{
				CurrentMemoryOffset = startOffset;
				MemoryWindow = memoryWindow;

				IsProcessing = true;

                // First check if the card software is alive
			    if (!RouterCard.IsActive)
			    {
			        // A failed clean is the only case in which the message is reported as not
			        // handled.
			        if (!RouterCard.CleanDomainAndPublishAssistant(MemoryWindow)) return false;

			        // Change the source memory to the values that we read from the router
					uint[] memory = MemoryWindow.GetMemory();
			        // The new window starts at 0 over the whole array, so decoding begins at the
			        // first layout word instead of the caller's start offset.
			        MemoryWindow = new MemoryWindow(memory, 0, (uint)memory.Length);

					// Continue handling the message as if it was originated by shared memory
					CurrentMemoryOffset = PaneOptionsConditionSet.wrapperLength;
			    }

                // Done means the window is used up, and the message still counts as handled, just
                // as it does when every stage runs to the end.
                if (ProcessRackWords() == ProcessResult.Done) return true;

                // Card 0 words are decoded through activeCategory and card 1 words through
                // fontHeader; if a card is absent, the window jumps straight to nextVariable or
                // currentGenerator.
                if (ProcessIOCardWords(0, PaneOptionsConditionSet.activeCategory, PaneOptionsConditionSet.nextVariable) == ProcessResult.Done) return true;
                if (ProcessIOCardWords(1, PaneOptionsConditionSet.fontHeader, PaneOptionsConditionSet.currentGenerator) == ProcessResult.Done) return true;

                if (ProcessAdcNames() == ProcessResult.Done) return true;
                if (ProcessDacNames() == ProcessResult.Done) return true;
                
                return true;
			}
			finally
			{
				IsProcessing = false;
                MemoryWindow = null;
				CurrentMemoryOffset = PaneOptionsConditionSet.wrapperLength;
			}
		}

        private ProcessResult ProcessRackWords()
        {
            // A message that starts past the rack name skips every rack step and goes straight to
            // the I/O card stages.
            if (CurrentMemoryOffset >= RackNameEnd) return ProcessResult.Continue;

            // Rack type and rack ID are read at the first two header offsets and then fall through
            // to the shared one-word skip, while the other header words are skipped unread. Any
            // offset not listed throws ApplicationException.
            while (CurrentMemoryOffset < RackHeaderEnd)
            {
                switch (CurrentMemoryOffset)
                {
                    case PaneOptionsConditionSet.wrapperLength:
                        RouterCard.RackType = MemoryWindow.GetCurrent().GetWord();
                        goto case PaneOptionsConditionSet.nextHandler;
                    case PaneOptionsConditionSet.wrapperAvailable:
                        RouterCard.RackId = MemoryWindow.GetCurrent().GetWord();
                        goto case PaneOptionsConditionSet.nextHandler;
                    case PaneOptionsConditionSet.nextHandler:
                    case PaneOptionsConditionSet.nextMessage:
                    case PaneOptionsConditionSet.activeOutput:
                        {
                            if (!Skip(1)) return ProcessResult.Done;
                            break;
                        }
                    default:
                        throw new ApplicationException("Unexpected memory offset");
                }
            }

            while (CurrentMemoryOffset < GpiWordsEnd)
            {
                switch (CurrentMemoryOffset)
                {
					case PaneOptionsConditionSet.childContainer:
						if (ProcessGpiWord(g => g.OutputsWord) == ProcessResult.Done) return ProcessResult.Done;
						break;
					case PaneOptionsConditionSet.currentPropStore:
						if (ProcessGpiWord(g => g.InputsWord) == ProcessResult.Done) return ProcessResult.Done;
						break;
                    default:
						throw new ApplicationException("Unexpected memory offset");
                }
            }

            // Status words are decoded only if the offset has not yet reached the rack name. Each
            // listed offset is read and traced, other offsets are read over without effect, and
            // every word is then stepped past by Skip(1). A non-zero card status marks that hosted
            // card as fitted.
            if (CurrentMemoryOffset < RackNameOffset)
            {
                while (CurrentMemoryOffset < StatusWordsEnd)
                {
                    switch (CurrentMemoryOffset)
                    {
                        case PaneOptionsConditionSet.variable:
                            {
                                ushort status = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got card return status {0}", status);
                                break;
                            }
                        case PaneOptionsConditionSet.childWindow:
                            {
                                ushort firmwareId = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got rack firmware Id {0}", firmwareId);
                                RouterCard.FirmwareVersion = firmwareId;
                                break;
                            }
                        case PaneOptionsConditionSet.nameHeader:
                            {
                                ushort status = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 0 status {0}", status);

                                IOCard.CardDriver card = GetHostedCard(0);
                                if (card != null) card.IsFitted = (status != 0);
                                break;
                            }
                        case PaneOptionsConditionSet.queryToken:
                            {
                                ushort firmwareId = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 0 firmware Id {0}", firmwareId);

                                IOCard.CardDriver card = GetHostedCard(0);
                                if (card != null) card.FirmwareVersion = firmwareId;
                                break;
                            }
                        case PaneOptionsConditionSet.windowHandle:
                            {
                                ushort status = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 1 status {0}", status);

                                IOCard.CardDriver card = GetHostedCard(1);
                                if (card != null) card.IsFitted = (status != 0);
                                break;
                            }
                        case PaneOptionsConditionSet.parentNode:
                            {
                                ushort firmwareId = MemoryWindow.GetCurrent().GetWord();
                                RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 1 firmware Id {0}", firmwareId);

                                IOCard.CardDriver card = GetHostedCard(1);
                                if (card != null) card.FirmwareVersion = firmwareId;
                                break;
                            }
                    }
                    if (!Skip(1)) return ProcessResult.Done;
                }

                // Jumps the gap before the rack name; starting at 13, for example, this skips 20 -
                // 13 = 7 words.
                if (!Skip(RackNameOffset - CurrentMemoryOffset)) return ProcessResult.Done;
            }

            if (CurrentMemoryOffset >= RackNameOffset)
            {
                // The name handler returns the number of words it consumed, and the offset
                // advances by that count; an empty window afterwards ends the message.
                ushort length = RouterCard.NameInMemory.HandleMemoryChanged(MemoryWindow, (uint) CurrentMemoryOffset);
                if (MemoryWindow.Remaining == 0)
                {
                    return ProcessResult.Done;
                }
                CurrentMemoryOffset += length;
            }

            return ProcessResult.Continue;
        }

        /// <summary>
        /// When there is no GPI driver or the selector gives no word, the word is skipped so that
        /// the offset stays aligned with the window.
        /// </summary>
        ProcessResult ProcessGpiWord(Func<GpiIODriver, WordInMemory> selectWord)
        {
            GpiIODriver gpiDriver = RouterCard.GpiIODriver;
            if (gpiDriver != null)
            {
                WordInMemory word = selectWord(gpiDriver);
                if (word != null)
                {
                    word.HandleMemoryChanged(MemoryWindow, (uint) CurrentMemoryOffset);
                    if (MemoryWindow.Remaining == 0)
                    {
                        return ProcessResult.Done;
                    }
                    CurrentMemoryOffset++;
                    return ProcessResult.Continue;
                }
            }
            if (!Skip(1))
                return ProcessResult.Done;
            return ProcessResult.Continue;
        }

        ProcessResult ProcessIOCardWords(int cardIndex, PaneOptionsConditionSet lastOffset,PaneOptionsConditionSet endOffset)
        {
            IOCard.CardDriver[] cards = RouterCard.HostedIOCards;
            
            IOCard.CardDriver card = 
                cards.Length > cardIndex
                    ? cards[cardIndex]
                    : null;

            if (card == null)
            {
                // For a missing card, the rest of its range is skipped in one move, and a short
                // move ends the message.
                if (CurrentMemoryOffset < endOffset && Skip(endOffset - CurrentMemoryOffset) == false)
                    return ProcessResult.Done;
            }
            else
            {
                while (CurrentMemoryOffset <= lastOffset)
                {
                    // Words that have a handler are decoded, and all other words are stepped over
                    // one at a time.
                    if (card.WordsInMemory.TryGetValue((uint) CurrentMemoryOffset, out var word))
                        word.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                    else
                        MemoryWindow.Move(1);

                    if (MemoryWindow.Remaining == 0)
                        return ProcessResult.Done;

                    CurrentMemoryOffset++;
                }
            }
            return ProcessResult.Continue;
        }

        private ProcessResult ProcessAdcNames()
        {
            while (CurrentMemoryOffset < DacNamesOffset)
            {
                // Integer division maps the offset to its channel; for example, offset 215 gives
                // (215-190)/10 = 2.
                uint channel = (uint) (CurrentMemoryOffset - AdcNamesOffset)/NameStride;
                NameStringInMemory name = RouterCard.AnalogueIO?.GetAdcName(channel);
                // A missing name, or no analogue IO at all, skips the remainder of the ADC area in
                // one move.
                if (name == null)
                {
                    // Skip to the DAC names
                    int count = DacNamesOffset - CurrentMemoryOffset;
                    if (MemoryWindow.Move(count) != count) return ProcessResult.Done;
                    CurrentMemoryOffset += count;
                }
                else
                {
                    ushort length = name.HandleMemoryChanged(MemoryWindow, (uint) CurrentMemoryOffset);
                    if (MemoryWindow.Remaining == 0)
                        return ProcessResult.Done;
                    CurrentMemoryOffset += length;
                }
            }
            return ProcessResult.Continue;
        }

        private ProcessResult ProcessDacNames()
        {
            while (CurrentMemoryOffset < DacNamesEnd)
            {
                uint channel = (uint) (CurrentMemoryOffset - DacNamesOffset)/NameStride;
                NameStringInMemory name = RouterCard.AnalogueIO?.GetDacName(channel);
                if (name == null)
                {
                    // A missing DAC name ends the message, since no stage follows this one.
                    return ProcessResult.Done; // No more data
                }
                ushort length = name.HandleMemoryChanged(MemoryWindow, (uint) CurrentMemoryOffset);
                if (MemoryWindow.Remaining == 0)
                    return ProcessResult.Done;
                CurrentMemoryOffset += length;
            }
            return ProcessResult.Continue;
        }
        #endregion

        #region Private functions

        /// <summary>
        /// The offset advances only when the window reports moving the full count; after a short
        /// move it is left unchanged and false is returned.
        /// </summary>
        private bool Skip(int count)
        {
            if (MemoryWindow.Move(count) != count) return false;
            CurrentMemoryOffset += count;
            return true;
        }

        #endregion

        #region Destructor / IDisposable implementation

        /// <summary>
        /// The finalizer path clears nothing, because references are released only when disposing
        /// is true.
        /// </summary>
        ~StatusController()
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
        #endregion

        /// <summary>
        /// Continue passes control to the next stage, and Done stops the whole message.
        /// </summary>
        private enum ProcessResult
        {
            Continue = 0,
            Done = 1
        }
    }
}
