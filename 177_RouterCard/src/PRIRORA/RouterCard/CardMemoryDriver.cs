namespace PRIRORA.RouterCard
{
    using System;
    using System.Diagnostics;

    using PRIRORA.IODevice.Memory;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Driver that reads the card information, I/O card details
    /// and names from the memory of a router card.
    /// </summary>
    internal sealed class CardMemoryDriver :
        IDisposable
    {
        /// <summary>
        /// The offset of the first GPI word.
        /// </summary>
        private const int GpiWordsOffset = 5;

        /// <summary>
        /// The offset of the first I/O card information word.
        /// </summary>
        private const int CardInfoOffset = 7;

        /// <summary>
        /// The offset after the last I/O card information word.
        /// </summary>
        private const int CardInfoEndOffset = 13;

        /// <summary>
        /// The offset of the rack name.
        /// </summary>
        private const int RackNameOffset = 20;

        /// <summary>
        /// The offset after the rack name.
        /// </summary>
        private const int RackNameEndOffset = 30;

        /// <summary>
        /// The offset of the first ADC name.
        /// </summary>
        private const int AdcNamesOffset = 190;

        /// <summary>
        /// The offset of the first DAC name.
        /// </summary>
        private const int DacNamesOffset = 510;

        /// <summary>
        /// The offset after the last DAC name.
        /// </summary>
        private const int DacNamesEndOffset = 830;

        /// <summary>
        /// The length of a name in memory.
        /// </summary>
        private const int NameLength = 10;

        /// <summary>
        /// The object that hosts the driver.
        /// </summary>
        private Card041 routerCard;

        /// <summary>
        /// The memory being processed.
        /// </summary>
        private MemoryWindow memoryWindow;

        /// <summary>
        /// The current offset into the memory.
        /// </summary>
        private SolutionManagerDatabaseEditor currentMemoryOffset;

        /// <summary>
        /// Indicates when the incoming memory is being processed.
        /// </summary>
        private bool isProcessing;

        /// <summary>
        /// Initialises a new instance of the <see cref="CardMemoryDriver"/> class.
        /// </summary>
        /// <param name="routerCard">The hosting rack object.</param>
        public CardMemoryDriver(Card041 routerCard)
        {
            // The assert only checks for null; the constructor stores the card whether or not the
            // check passes.
            PriroraAssert.Assert(routerCard != null,
                             "routerCard != null");

            this.RouterCard = routerCard;
        }

        /// <summary>
        /// Gets or sets the object that hosts the driver.
        /// </summary>
        public Card041 RouterCard
        {
            get { return this.routerCard; }
            set { this.routerCard = value; }
        }

        /// <summary>
        /// Gets or sets the memory being processed.
        /// </summary>
        private MemoryWindow MemoryWindow
        {
            get { return this.memoryWindow; }
            set { this.memoryWindow = value; }
        }

        /// <summary>
        /// Gets or sets the current offset into the memory.
        /// </summary>
        private SolutionManagerDatabaseEditor CurrentMemoryOffset
        {
            get { return this.currentMemoryOffset; }
            set { this.currentMemoryOffset = value; }
        }

        /// <summary>
        /// Gets the card driver at a specified location.
        /// </summary>
        /// <param name="index">The index of the driver.</param>
        /// <returns>The driver.</returns>
        private IOCard.CardDriver GetHostedCard(int index)
        {
            IOCard.CardDriver[] cardDrivers = this.RouterCard.HostedIOCards;
            // An index past the end of the hosted cards yields null instead of throwing, so a card
            // that is not fitted is skipped.
            return cardDrivers.Length <= index ? null : cardDrivers[index];
        }

        /// <summary>
        /// Gets or sets a value indicating when memory is 
        /// actively processed by the <see cref="CardMemoryDriver"/> class.
        /// </summary>
        private bool IsProcessing
        {
            get { return this.isProcessing; }
            set { this.isProcessing = value; }
        }

        /// <summary>
        /// Gets called when memory is changed to process its contents.
        /// </summary>
        /// <param name="memoryWindow">The changed memory.</param>
        /// <param name="memoryOffset">The offset of the changed memory.</param>
        /// <returns>
        /// False if the memory is rejected by the card; true otherwise.
        /// </returns>
        public bool HandleMemoryChanged(MemoryWindow memoryWindow, SolutionManagerDatabaseEditor memoryOffset)
        {
            try
            {
                // The offset and window are only valid for the length of this call and are cleared
                // in finally.
                this.CurrentMemoryOffset = memoryOffset;
                this.MemoryWindow = memoryWindow;
                this.IsProcessing = true;

                // While the card is not active, the update is first checked by the card; if
                // accepted, the whole memory is reparsed from offset zero.
                if (!this.RouterCard.IsActive)
                {
                    // A false result means the card rejected the memory, and nothing else is
                    // parsed.
                    if (!this.RouterCard.SaveActivityAndExtractControl(this.MemoryWindow))
                    {
                        return false;
                    }

                    uint[] memory = this.MemoryWindow.GetMemory();
                    // The window is rebuilt to span the whole memory from word 0, so every section
                    // is read again.
                    this.MemoryWindow = new MemoryWindow(memory, 0u, (uint)memory.Length);
                    this.CurrentMemoryOffset = SolutionManagerDatabaseEditor.outputID;
                }

                // Sections are parsed in memory order, and each returns early once the window is
                // used up; reaching the end counts as success.
                if (this.ProcessCardInformation() == CardMemoryDriver.ProcessingState.EndOfMemory)
                {
                    return true;
                }

                // I/O card 0 words run up to and including the first offset; the second offset is
                // where its block ends, used when the card is absent.
                if (this.ProcessIOCardWords(0, SolutionManagerDatabaseEditor.activeManager, SolutionManagerDatabaseEditor.nameCount) == CardMemoryDriver.ProcessingState.EndOfMemory)
                {
                    return true;
                }

                if (this.ProcessIOCardWords(1, SolutionManagerDatabaseEditor.nodeInstance, SolutionManagerDatabaseEditor.previousName) == CardMemoryDriver.ProcessingState.EndOfMemory)
                {
                    return true;
                }

                if (this.ProcessAdcNames() == CardMemoryDriver.ProcessingState.EndOfMemory)
                {
                    return true;
                }

                this.ProcessDacNames();
                return true;
            }
            finally
            {
                // Reset in finally so a failed parse never leaves a stale window or offset for the
                // next call.
                this.IsProcessing = false;
                this.MemoryWindow = null;
                this.CurrentMemoryOffset = SolutionManagerDatabaseEditor.outputID;
            }
        }

        /// <summary>
        /// Processes the card information.
        /// </summary>
        /// <returns>The next action to take.</returns>
        private CardMemoryDriver.ProcessingState ProcessCardInformation()
        {
            // Once the offset is at or past the end of the rack name, this whole block has already
            // been handled.
            if ((int)this.CurrentMemoryOffset >= RackNameEndOffset)
            {
                return CardMemoryDriver.ProcessingState.Continue;
            }

            #region Check card information

            // Header words before the GPI words: rack type and rack ID are stored, the other known
            // offsets are skipped, and any other offset throws.
            while ((int)this.CurrentMemoryOffset < GpiWordsOffset)
            {
                switch (this.CurrentMemoryOffset)
                {
                    case SolutionManagerDatabaseEditor.outputID:
                        this.RouterCard.RackType = this.MemoryWindow.GetCurrent().GetWord();
                        break;

                    case SolutionManagerDatabaseEditor.firstLog:
                        this.RouterCard.RackId = this.MemoryWindow.GetCurrent().GetWord();
                        break;

                    case SolutionManagerDatabaseEditor.timerHandle:
                    case SolutionManagerDatabaseEditor.namesInstance:
                    case SolutionManagerDatabaseEditor.variableHandle:
                        break;

                    default:
                        throw new ApplicationException("Unexpected memory offset");
                }

                // Each header word uses one word of memory; a short window ends processing.
                if (!this.SkipMemory(1))
                {
                    return CardMemoryDriver.ProcessingState.EndOfMemory;
                }
            }

            #endregion
            #region Parse GPI words

            // Each GPI step moves the offset forward by exactly one word, which ends the loop.
            while ((int)this.CurrentMemoryOffset < CardInfoOffset)
            {
                switch (this.CurrentMemoryOffset)
                {
                    case SolutionManagerDatabaseEditor.idAvailable:
                        if (this.ProcessGpiWord(gpi => gpi.OutputsWord) != CardMemoryDriver.ProcessingState.Continue)
                        {
                            return CardMemoryDriver.ProcessingState.EndOfMemory;
                        }

                        break;

                    case SolutionManagerDatabaseEditor.addressAvailable:
                        if (this.ProcessGpiWord(gpi => gpi.InputsWord) != CardMemoryDriver.ProcessingState.Continue)
                        {
                            return CardMemoryDriver.ProcessingState.EndOfMemory;
                        }
                        break;

                    default:
                        throw new ApplicationException("Unexpected memory offset");
                }
            }
            #endregion
            #region Parse I/O card info
           
            // The I/O card info block is read only when the offset is still before the rack name.
            if ((int)this.CurrentMemoryOffset < RackNameOffset)
            {
                // The switch has no default, so any offset here with no case is passed over one
                // word at a time.
                while ((int)this.CurrentMemoryOffset < CardInfoEndOffset)
                {
                    switch (this.CurrentMemoryOffset)
                    {
                        #region Deal with return status

                        case SolutionManagerDatabaseEditor.querySet:
                            ushort status = this.MemoryWindow.GetCurrent().GetWord();
                            this.RouterCard.Trace
                                .TraceEvent(TraceEventType.Verbose,
                                            0,
                                            "Got card return status {0}",
                                            status);

                            break;

                        #endregion

                        #region Deal with firmware Id

                        case SolutionManagerDatabaseEditor.colorLength:
                            ushort firmwareVersionId = this.MemoryWindow.GetCurrent().GetWord();
                            this.RouterCard.Trace
                                .TraceEvent(TraceEventType.Verbose,
                                            0,
                                            "Got rack firmware Id {0}",
                                            firmwareVersionId);

                            this.RouterCard.FirmwareVersion = firmwareVersionId;
                            break;

                        #endregion

                        #region Deal with I/O#0 status

                        case SolutionManagerDatabaseEditor.firstUserData:
                            ushort isIoCard0Attached = this.MemoryWindow.GetCurrent().GetWord();
                            this.RouterCard.Trace
                                .TraceEvent(TraceEventType.Verbose,
                                            0,
                                            "Got I/O card 0 status {0}",
                                            isIoCard0Attached);

                            IOCard.CardDriver ioCard0 = this.GetHostedCard(0);
                            if (ioCard0 != null)
                            {
                                // Any nonzero status word marks the I/O card as fitted.
                                ioCard0.IsFitted = isIoCard0Attached != 0;
                            }

                            break;

                        #endregion

                        #region Deal with I/O#0 firmware Id

                        case SolutionManagerDatabaseEditor.idLength:
                            ushort ioCard0FirmwareVersionId = this.MemoryWindow.GetCurrent().GetWord();
                            this.RouterCard.Trace
                                .TraceEvent(TraceEventType.Verbose,
                                            0,
                                            "Got I/O card 0 firmware Id {0}",
                                            ioCard0FirmwareVersionId);

                            IOCard.CardDriver ioCard0AaFirmware = this.GetHostedCard(0);
                            if (ioCard0AaFirmware != null)
                            {
                                ioCard0AaFirmware.FirmwareVersion = ioCard0FirmwareVersionId;
                            }

                            break;

                        #endregion

                        #region Deal with I/O#1 status

                        case SolutionManagerDatabaseEditor.previousSyncObject:
                            ushort isIoCard1Attached = this.MemoryWindow.GetCurrent().GetWord();
                            this.RouterCard.Trace
                                .TraceEvent(TraceEventType.Verbose,
                                            0,
                                            "Got I/O card 1 status {0}",
                                            isIoCard1Attached);

                            IOCard.CardDriver ioCard1 = this.GetHostedCard(1);
                            if (ioCard1 != null)
                            {
                                ioCard1.IsFitted = isIoCard1Attached != 0;
                            }

                            break;

                        #endregion

                        #region Deal with I/O#1 firmware Id

                        case SolutionManagerDatabaseEditor.uriAvailable:
                            ushort ioCard1FirmwareVersionId = this.MemoryWindow.GetCurrent().GetWord();
                            this.RouterCard.Trace
                                .TraceEvent(TraceEventType.Verbose,
                                            0,
                                            "Got I/O card 1 firmware Id {0}",
                                            ioCard1FirmwareVersionId);

                            IOCard.CardDriver ioCard1AaFirmware = this.GetHostedCard(1);
                            if (ioCard1AaFirmware != null)
                            {
                                ioCard1AaFirmware.FirmwareVersion = ioCard1FirmwareVersionId;
                            }

                            break;

                        #endregion
                    }

                    if (!this.SkipMemory(1))
                    {
                        return CardMemoryDriver.ProcessingState.EndOfMemory;
                    }
                }

                // The gap between the end of the card info and the start of the rack name is
                // skipped in one move.
                if (!this.SkipMemory(RackNameOffset - (int)this.CurrentMemoryOffset))
                {
                    return CardMemoryDriver.ProcessingState.EndOfMemory;
                }
            }

            #endregion

            #region Parse rack name

            if ((int)this.CurrentMemoryOffset >= RackNameOffset)
            {
                // The name block consumes words from the window and returns how many words it
                // used, which moves the offset on.
                ushort offset =
                    ((BlockOfMemory)this.RouterCard.NameInMemory)
                    .HandleMemoryChanged(this.MemoryWindow, (uint)this.CurrentMemoryOffset);

                // The remaining count is checked after the call, so a name that exactly fills the
                // window still counts as end of memory.
                if (this.MemoryWindow.Remaining == 0)
                {
                    return CardMemoryDriver.ProcessingState.EndOfMemory;
                }

                this.CurrentMemoryOffset = (SolutionManagerDatabaseEditor)((int)(this.CurrentMemoryOffset) + offset);
            }
            #endregion
            return CardMemoryDriver.ProcessingState.Continue;
        }

        /// <summary>
        /// Processes a GPI word.
        /// </summary>
        /// <param name="getWord">Selects the word of the GPI driver.</param>
        /// <returns>The next action to be taken.</returns>
        private CardMemoryDriver.ProcessingState ProcessGpiWord(
            Func<GpiIODriver, WordInMemory> getWord)
        {
            CardMemoryDriver.ProcessingState returnStatus;
            GpiIODriver gpiDriver = this.RouterCard.GpiIODriver;
            // With no GPI driver or no word, the word is skipped so the offset still moves on by
            // one.
            if (gpiDriver != null)
            {
                WordInMemory word = getWord(gpiDriver);
                if (word != null)
                {
                    word.HandleMemoryChanged(this.MemoryWindow, (uint)this.CurrentMemoryOffset);
                    if (this.MemoryWindow.Remaining == 0)
                    {
                        return CardMemoryDriver.ProcessingState.EndOfMemory;
                    }
                    // The word handler moves the window; only the tracked offset is moved here.
                    this.CurrentMemoryOffset++;
                    returnStatus = CardMemoryDriver.ProcessingState.Continue;
                    return returnStatus;
                }
            }
            if (!this.SkipMemory(1))
            {
                returnStatus = CardMemoryDriver.ProcessingState.EndOfMemory;
                return returnStatus;
            }
            returnStatus = CardMemoryDriver.ProcessingState.Continue;
            return returnStatus;
        }

        /// <summary>
        /// Processes the memory words of a hosted I/O card.
        /// </summary>
        /// <param name="cardIndex">The index of the I/O card.</param>
        /// <param name="lastOffset">The offset of the last word of the card.</param>
        /// <param name="nextOffset">The offset following the words of the card.</param>
        /// <returns>The next action to take.</returns>
        private CardMemoryDriver.ProcessingState ProcessIOCardWords(int cardIndex, SolutionManagerDatabaseEditor lastOffset, SolutionManagerDatabaseEditor nextOffset)
        {
            IOCard.CardDriver[] cardDrivers = this.RouterCard.HostedIOCards;
            IOCard.CardDriver cardDriver = cardDrivers.Length > cardIndex ? cardDrivers[cardIndex] : null;
            if (cardDriver != null)
            {
                WordInMemory word;
                // Each word up to and including the last offset either goes to the card's matching
                // word or is skipped by moving the window one word.
                while (this.CurrentMemoryOffset <= lastOffset)
                {
                    if (cardDriver.WordsInMemory.TryGetValue(
                        (uint)this.CurrentMemoryOffset,
                        out word))
                    {
                        word.HandleMemoryChanged(this.MemoryWindow, (uint)this.CurrentMemoryOffset);
                    }
                    else
                    {
                        this.MemoryWindow.Move(1);
                    }

                    // Running out of window mid-card stops processing here; the card is not
                    // reported as done.
                    if (this.MemoryWindow.Remaining == 0)
                    {
                        return CardMemoryDriver.ProcessingState.EndOfMemory;
                    }

                    this.CurrentMemoryOffset += 1;
                }
            }
            else if (this.CurrentMemoryOffset < nextOffset && !this.SkipMemory((int)nextOffset - (int)this.CurrentMemoryOffset))
            {
                return CardMemoryDriver.ProcessingState.EndOfMemory;
            }

            return CardMemoryDriver.ProcessingState.Continue;
        }

        /// <summary>
        /// Processes the gain ADC names.
        /// </summary>
        /// <returns>The next action to take.</returns>
        private CardMemoryDriver.ProcessingState ProcessAdcNames()
        {
            while ((int)this.CurrentMemoryOffset < DacNamesOffset)
            {
                // Names are ten words each, so the index is the word distance from the first ADC
                // name divided by ten; for offset 210, (210-190)/10 gives index 2.
                uint index = (uint)((int)this.CurrentMemoryOffset - AdcNamesOffset) / NameLength;
                IOCard.AnalogueIO analogueIO = this.RouterCard.AnalogueIO;
                NameStringInMemory name = analogueIO != null ? analogueIO.GetAdcName(index) : null;
                // With no name at this index, the rest of the ADC area is skipped in one move up
                // to the first DAC name.
                if (name == null)
                {
                    int move = DacNamesOffset - (int)this.CurrentMemoryOffset;
                    if (this.MemoryWindow.Move(move) != move)
                    {
                        return CardMemoryDriver.ProcessingState.EndOfMemory;
                    }
                    this.CurrentMemoryOffset += move;
                }
                else
                {
                    ushort length = name.HandleMemoryChanged(this.MemoryWindow, (uint)this.CurrentMemoryOffset);
                    if (this.MemoryWindow.Remaining == 0)
                    {
                        return CardMemoryDriver.ProcessingState.EndOfMemory;
                    }

                    // The offset moves by the length the name handler reports, which is not always
                    // a full ten words.
                    this.CurrentMemoryOffset = (SolutionManagerDatabaseEditor)((int)(this.CurrentMemoryOffset) + length);
                }
            }
            return CardMemoryDriver.ProcessingState.Continue;
        }

        /// <summary>
        /// Processes the gain DAC names
        /// </summary>
        /// <returns>The next action to take.</returns>
        private CardMemoryDriver.ProcessingState ProcessDacNames()
        {
            while ((int)this.CurrentMemoryOffset < DacNamesEndOffset)
            {
                // The DAC index is found the same way from offset 510; for offset 530,
                // (530-510)/10 gives index 2.
                uint index = (uint)((int)this.CurrentMemoryOffset - DacNamesOffset) / NameLength;
                IOCard.AnalogueIO analogueIO = this.RouterCard.AnalogueIO;
                NameStringInMemory name = analogueIO != null ? analogueIO.GetDacName(index) : null;

                // A missing DAC name ends processing, unlike the ADC loop, because nothing is read
                // after the DAC names.
                if (name == null)
                {
                    return CardMemoryDriver.ProcessingState.EndOfMemory;
                }

                ushort length = name.HandleMemoryChanged(this.MemoryWindow, (uint)this.CurrentMemoryOffset);
                if (this.MemoryWindow.Remaining == 0)
                {
                    return CardMemoryDriver.ProcessingState.EndOfMemory;
                }

                this.CurrentMemoryOffset = (SolutionManagerDatabaseEditor)((int)(this.CurrentMemoryOffset) + length);
            }
            return CardMemoryDriver.ProcessingState.Continue;
        }

        /// <summary>
        /// Moves past a section of the memory.
        /// </summary>
        /// <param name="length">The amount of memory to move past.</param>
        /// <returns>True if the memory moved past, false if not.</returns>
        private bool SkipMemory(int length)
        {
            // The offset moves only when the window moved the full length, so on a short move the
            // offset is left behind the window.
            if (this.MemoryWindow.Move(length) != length)
            {
                return false;
            }
            this.CurrentMemoryOffset += length;
            return true;
        }

        /// <summary>
        /// Finaliser for the <see cref="CardMemoryDriver"/> class.
        /// </summary>
        ~CardMemoryDriver()
        {
            // The finaliser holds no unmanaged state, so it releases nothing.
            this.Dispose(false);
        }

        /// <summary>
        /// Disposes of the <see cref="CardMemoryDriver"/> class.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes of managed memory.
        /// </summary>
        /// <param name="disposing">
        /// True if finaliser code and managed code is being disposed;
        /// false if only finaliser code being disposed.
        /// </param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the references are dropped; the router card is not disposed here.
                this.RouterCard = null;
                this.MemoryWindow = null;
            }
        }

        /// <summary>
        /// The state of the processing of the memory.
        /// </summary>
        private enum ProcessingState
        {
            Continue,
            EndOfMemory
        }
    }
}
