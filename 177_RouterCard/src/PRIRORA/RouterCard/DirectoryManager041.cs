/*
 * Merges router card hardware memory into the in-memory state of a Card041; the memory arrives as
 * a MemoryWindow starting at a given offset. BatchBuildServer stores the window and offset in
 * fields, then runs the section updaters in address order: rack and GPI registers plus card name,
 * hosted card 0, hosted card 1, ADC names, DAC names. Each updater compares the shared
 * CurrentMemoryOffset with its region bounds, consumes from the window and advances the offset, so
 * a window that starts partway through memory passes over earlier sections. An updater returns
 * Stop when the window runs out or data cannot be placed, and that ends the batch. The abstract
 * XmlFileCollectionDirectoryManager exposes only RouterCard; its other IHostsRouterCard members
 * throw NotSupportedException.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RouterCard;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.TalbeVik.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.RouterCard
{
    abstract class XmlFileCollectionDirectoryManager : IHostsRouterCard
    {
        public abstract Card041 RouterCard { get; }

        protected XmlFileCollectionDirectoryManager()
        {
        }

        public ReaderWriter ReaderWriter
        {
            get { throw new NotSupportedException(); }
        }

        public IProvidesOperatingLevel OperatingLevel
        {
            get { throw new NotSupportedException(); }
        }

        public PRIRORA.Severity.SeverityTraceSource Trace
        {
            get { throw new NotSupportedException(); }
        }
    }
}


namespace PRIRORA.RouterCard
{
    /// <summary>
    ///   Handles memory updates for a router card.
    /// </summary>
    sealed class ToolboxResolverDirectoryManager : IDisposable
    {
        /// <summary>
        /// Region bounds that the updaters compare CurrentMemoryOffset against. Each End value is
        /// the first offset past its region, so a loop on offset &lt; End covers the region. By the
        /// arithmetic, the ADC and DAC name regions each span 320 offsets, which is 32 blocks of
        /// ten.
        /// </summary>
        const DirectoryProviderDirectoryManager RackRegistersEnd = (DirectoryProviderDirectoryManager)5;
        const DirectoryProviderDirectoryManager GpiRegistersEnd = (DirectoryProviderDirectoryManager)7;
        const DirectoryProviderDirectoryManager CardRegistersEnd = (DirectoryProviderDirectoryManager)13;
        const DirectoryProviderDirectoryManager NameOffset = (DirectoryProviderDirectoryManager)20;
        const DirectoryProviderDirectoryManager RackSectionEnd = (DirectoryProviderDirectoryManager)30;
        const DirectoryProviderDirectoryManager AdcNamesOffset = (DirectoryProviderDirectoryManager)190;
        const DirectoryProviderDirectoryManager DacNamesOffset = (DirectoryProviderDirectoryManager)510;
        const DirectoryProviderDirectoryManager DacNamesEnd = (DirectoryProviderDirectoryManager)830;

        /// <summary>
        /// Stop makes BatchBuildServer return at once, skipping the later sections; Continue lets
        /// the next section run.
        /// </summary>
        enum UpdateResult
        {
            Continue = 0,
            Stop = 1
        }

        /// <summary>
        ///   The <see cref="Card041"/> that this object is handling memory updates for.
        /// </summary>
        Card041 _card041;

        /// <summary>
        /// Asserts the card is non-null before storing it as RouterCard.
        /// </summary>
        public ToolboxResolverDirectoryManager(Card041 card)
        {
            PriroraAssert.Assert(card != null, "routerCard != null");
            RouterCard = card;
        }

        public Card041 RouterCard
        {
            get { return _card041; }
            set { _card041 = value; }
        }

        /// <summary>
        ///   The memory being merged with <see cref="RouterCard"/>'s memory.
        /// </summary>
        MemoryWindow _memoryWindow;

        MemoryWindow MemoryWindow
        {
            get { return _memoryWindow; }
            set { _memoryWindow = value; }
        }

        /// <summary>
        ///   The memory offset, within <see cref="RouterCard"/>'s equiped memory, that the current memory is being merged at.
        /// </summary>
        DirectoryProviderDirectoryManager _memory;

        DirectoryProviderDirectoryManager CurrentMemoryOffset
        {
            get { return _memory; }
            set { _memory = value; }
        }

        /// <summary>
        /// Returns null instead of throwing when cardIndex is at or past the end of HostedIOCards,
        /// so every caller null-checks the result.
        /// </summary>
        CardDriver GetHostedCard(int cardIndex)
        {
            CardDriver[] cards = RouterCard.HostedIOCards;
            return cards.Length > cardIndex ? cards[cardIndex] : null;
        }

        /// <summary>
        ///   Whether <see cref="RouterCard"/>'s memory is being merged.
        /// </summary>
        bool _processing;

        bool IsProcessing
        {
            get { return _processing; }
            set { _processing = value; }
        }

        /// <summary>
        ///   Merge the card hardware memory into <see cref="RouterCard"/>'s in memory storage.
        /// </summary>
        /// <param name="memoryWindow">
        ///   The memory to merge into RouterCard's in memory storage.
        /// </param>
        public bool BatchBuildServer(MemoryWindow memoryWindow, DirectoryProviderDirectoryManager memoryOffset)
        {
            try
            {
                CurrentMemoryOffset = memoryOffset;
                MemoryWindow = memoryWindow;
                IsProcessing = true;

                // For an inactive card, the window's full buffer is rewrapped from index 0 and the
                // offset is reset to captionID. The whole memory is then processed from its start
                // rather than from memoryOffset.
                if (!RouterCard.IsActive)
                {
                    if (!RouterCard.EditBookmarkAndReplaceDomain(MemoryWindow))
                        return false;

                    uint[] buffer = MemoryWindow.GetMemory();
                    MemoryWindow = new MemoryWindow(buffer, 0, (uint)buffer.Length);
                    CurrentMemoryOffset = DirectoryProviderDirectoryManager.captionID;
                }

                // Sections run in ascending address order, and each returns Continue at once when
                // the offset is already past its region.
                if (UpdateRackMemory() == UpdateResult.Stop)
                    return true;
                if (UpdateCardMemory(0, DirectoryProviderDirectoryManager.filterID, DirectoryProviderDirectoryManager.urlInstance) == UpdateResult.Stop)
                    return true;
                if (UpdateCardMemory(1, DirectoryProviderDirectoryManager.versionDisposed, DirectoryProviderDirectoryManager.dataDisposed) == UpdateResult.Stop)
                    return true;
                if (UpdateAdcNames() == UpdateResult.Stop)
                    return true;
                UpdateDacNames();

                return true;
            }
            finally
            {
                IsProcessing = false;
                MemoryWindow = null;
                CurrentMemoryOffset = DirectoryProviderDirectoryManager.captionID;
            }
        }

        /// <summary>
        /// Does nothing when the offset is at or past RackSectionEnd. Below RackRegistersEnd, the
        /// rack offsets are handled one at a time, and the GPI words follow up to GpiRegistersEnd.
        /// In both of these loops, an unlisted offset throws. Card registers up to CardRegistersEnd
        /// are then read and applied, the gap up to NameOffset is skipped, and finally the card
        /// name block is merged.
        /// </summary>
        UpdateResult UpdateRackMemory()
        {
            if (CurrentMemoryOffset >= RackSectionEnd)       // We cannot process anything here.
                return UpdateResult.Continue;

            while (CurrentMemoryOffset < RackRegistersEnd)
                switch (CurrentMemoryOffset)
                {
                    case DirectoryProviderDirectoryManager.captionID:
                        // Rack Type
                        RouterCard.RackType = MemoryWindow.GetCurrent().GetWord();
                        // The current word is read without advancing; goto case reuses the Skip(1)
                        // in the shared case to move past it.
                        goto case DirectoryProviderDirectoryManager.rootLog;

                    case DirectoryProviderDirectoryManager.firstAddress:
                        // Rack ID
                        RouterCard.RackId = MemoryWindow.GetCurrent().GetWord();

                        goto case DirectoryProviderDirectoryManager.rootLog;

                    default:
                        throw new ApplicationException("Unexpected memory offset");

                    case DirectoryProviderDirectoryManager.rootLog:
                    case DirectoryProviderDirectoryManager.namesMap:
                    case DirectoryProviderDirectoryManager.lastTimer:
                        if (!Skip(1))
                            return UpdateResult.Stop;
                        break;
                }

            // Input and outputs registers next.
            while (CurrentMemoryOffset < GpiRegistersEnd)
                switch (CurrentMemoryOffset)
                {
                    // timerLength maps to the GPI outputs word and parentUri to the inputs word.
                    // UpdateGpiWord skips one offset when either word is unavailable.
                    case DirectoryProviderDirectoryManager.timerLength:
                        if (UpdateGpiWord(gpi => gpi.OutputsWord) != UpdateResult.Continue)
                            return UpdateResult.Stop;
                        break;

                    case DirectoryProviderDirectoryManager.parentUri:
                        if (UpdateGpiWord(gpi => gpi.InputsWord) != UpdateResult.Continue)
                            return UpdateResult.Stop;
                        break;

                    default:
                        throw new ApplicationException("Unexpected memory offset");
                }

            // The card register block and the gap before the name are visited only while the
            // offset has not yet reached NameOffset.
            if (CurrentMemoryOffset < NameOffset)
            {
                while (CurrentMemoryOffset < CardRegistersEnd)
                {
                    switch (CurrentMemoryOffset)
                    {
                        // The cases only read the current word, and the Skip(1) after the switch
                        // consumes it. Offsets with no case are still consumed there and passed
                        // over without any effect.
                        case DirectoryProviderDirectoryManager.rootVersion:
                            // Card Response
                            ushort value = MemoryWindow.GetCurrent().GetWord();
                            RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got card return status {0}", value);
                            break;

                        case DirectoryProviderDirectoryManager.valuesList:
                            // Card  Firmware Id
                            ushort firmwareId = MemoryWindow.GetCurrent().GetWord();
                            RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got rack firmware Id {0}", firmwareId);
                            RouterCard.FirmwareVersion = firmwareId;
                            break;

                        case DirectoryProviderDirectoryManager.lastManager:
                            // I/O Card 0 Response
                            ushort card0Response = MemoryWindow.GetCurrent().GetWord();
                            RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 0 status {0}", card0Response);
                            // Hosted card 0 is marked fitted when its response word is non-zero.
                            // When there is no driver at that index, nothing is updated.
                            CardDriver cardDriver0 = GetHostedCard(0);
                            if (cardDriver0 != null)
                                cardDriver0.IsFitted = (card0Response != 0);
                            break;

                        case DirectoryProviderDirectoryManager.childColor:
                            // I/O Card 0 Firmware Id
                            ushort firmwareId0 = MemoryWindow.GetCurrent().GetWord();
                            RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 0 firmware Id {0}", firmwareId0);
                            CardDriver cardDriver1 = GetHostedCard(0);
                            if (cardDriver1 != null)
                                cardDriver1.FirmwareVersion = firmwareId0;
                            break;

                        case DirectoryProviderDirectoryManager.rootQuery:
                            // I/O Card 1 Response
                            ushort value1 = MemoryWindow.GetCurrent().GetWord();
                            RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 1 status {0}", value1);
                            CardDriver cardDriver2 = GetHostedCard(1);
                            if (cardDriver2 != null)
                                cardDriver2.IsFitted = (value1 != 0);
                            break;

                        case DirectoryProviderDirectoryManager.versionCount:
                            // I/O Card 1 Firmware Id
                            ushort firmwareId1 = MemoryWindow.GetCurrent().GetWord();
                            RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 1 firmware Id {0}", firmwareId1);
                            CardDriver cardDriver3 = GetHostedCard(1);
                            if (cardDriver3 != null)
                                cardDriver3.FirmwareVersion = firmwareId1;
                            break;
                    }

                    if (!Skip(1))
                        return UpdateResult.Stop;
                }

                // Example: leaving the loop at offset 13 skips 20 - 13 = 7 offsets to reach
                // NameOffset. The result is Stop if the window holds fewer than that.
                if (!Skip(NameOffset - CurrentMemoryOffset))
                    return UpdateResult.Stop;
            }

            // Card name.
            if (CurrentMemoryOffset >= NameOffset)
            {
                // The name block returns how many offsets it consumed, and that count is added to
                // the offset. Remaining is checked first, so a window emptied by the name stops
                // the batch before the offset is updated.
                ushort skip = ((BlockOfMemory)RouterCard.NameInMemory).HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                if (MemoryWindow.Remaining == 0)
                    return UpdateResult.Stop;

                // Update our memory offset.
                CurrentMemoryOffset = CurrentMemoryOffset + skip;
            }

            return UpdateResult.Continue;
        }

        /// <summary>
        ///   Update a boolean input/output memory block from hardware.
        /// </summary>
        /// <param name="filterSelector">
        ///   A function that returns the boolean input/output memory block from <see cref="RouterCard.GpiIODriver"/>.
        /// </param>
        UpdateResult UpdateGpiWord(Func<GpiIODriver, WordInMemory> filterSelector)
        {
            DirectoryProviderDirectoryManager currentMemory = CurrentMemoryOffset;
            GpiIODriver gpiIODriver = RouterCard.GpiIODriver;

            if (gpiIODriver != null)
            {
                WordInMemory inputsWord = filterSelector(gpiIODriver);
                if (inputsWord != null)
                {
                    inputsWord.HandleMemoryChanged(MemoryWindow, (uint)currentMemory);

                    if (MemoryWindow.Remaining == 0)
                        return UpdateResult.Stop;

                    CurrentMemoryOffset = currentMemory + 1;
                    return UpdateResult.Continue;
                }
            }

            // Skip a word if either we don't have a GPI IO driver, or the appropriate memory block within the
            // GPI IO driver was not available.
            if (!Skip(1))
                return UpdateResult.Stop;

            return UpdateResult.Continue;
        }

        /// <summary>
        /// With no hosted card at cardIndex, the offset jumps to finish in one skip, or stays put
        /// if it is already there. With a card, the loop walks one offset at a time while the
        /// offset is at most start. Each offset goes to its WordInMemory when one exists; otherwise
        /// the window moves by one. The loop returns Stop once the window is empty.
        /// </summary>
        UpdateResult UpdateCardMemory(int cardIndex, DirectoryProviderDirectoryManager start, DirectoryProviderDirectoryManager finish)
        {
            CardDriver cardDriver = GetHostedCard(cardIndex);

            if (cardDriver == null)
            {
                if (CurrentMemoryOffset < finish && !Skip(finish - CurrentMemoryOffset))
                    return UpdateResult.Stop;
            }
            else
                while (CurrentMemoryOffset <= start)
                {
                    WordInMemory memForOffset;
                    // WordsInMemory is keyed by absolute offset, and the same offset is passed on
                    // to HandleMemoryChanged.
                    if (cardDriver.WordsInMemory.TryGetValue((uint)CurrentMemoryOffset, out memForOffset))
                    {
                        memForOffset.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                    }
                    else
                    {
                        MemoryWindow.Move(1);
                    }

                    if (MemoryWindow.Remaining == 0)
                        return UpdateResult.Stop;

                    CurrentMemoryOffset = CurrentMemoryOffset + 1;
                }

            return UpdateResult.Continue;
        }

        /// <summary>
        ///   Update the ADC name memory blocks from hardware.
        /// </summary>
        UpdateResult UpdateAdcNames()
        {
            while (CurrentMemoryOffset < DacNamesOffset)
            {
                uint adcIndex = (uint)(CurrentMemoryOffset - AdcNamesOffset) / 10;
                NameStringInMemory adcName = RouterCard.AnalogueIO == null ? null : RouterCard.AnalogueIO.GetAdcName(adcIndex);

                // A missing ADC name, or no analogue I/O at all, skips the rest of the ADC region
                // in one move to DacNamesOffset. Later ADC names in the region are then not
                // visited.
                if (adcName == null)
                {
                    int skipNow = (int)(DacNamesOffset - CurrentMemoryOffset);
                    // Skip now to the next block.
                    if (MemoryWindow.Move(skipNow) != skipNow)
                        return UpdateResult.Stop;

                    CurrentMemoryOffset = CurrentMemoryOffset + skipNow;
                }
                else
                {
                    ushort skip = adcName.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                    if (MemoryWindow.Remaining == 0)
                        return UpdateResult.Stop;

                    CurrentMemoryOffset = CurrentMemoryOffset + skip;
                }
            }

            return UpdateResult.Continue;
        }

        /// <summary>
        /// DAC names are indexed the same way from DacNamesOffset; for example, offset 530 gives
        /// index 2. Unlike the ADC updater, a missing DAC name or missing analogue I/O returns Stop
        /// at once without skipping.
        /// </summary>
        UpdateResult UpdateDacNames()
        {
            while (CurrentMemoryOffset < DacNamesEnd)
            {
                uint dacIndex = (uint)(CurrentMemoryOffset - DacNamesOffset) / 10;
                NameStringInMemory dacName = RouterCard.AnalogueIO == null ? null : RouterCard.AnalogueIO.GetDacName(dacIndex);

                if (dacName == null)
                    return UpdateResult.Stop;

                ushort skip = dacName.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                if (MemoryWindow.Remaining == 0)
                    return UpdateResult.Stop;

                CurrentMemoryOffset = CurrentMemoryOffset + skip;
            }

            return UpdateResult.Continue;
        }

        /// <summary>
        /// Moves the window and the offset together. If Move advances fewer than the requested
        /// count, the method returns false and leaves CurrentMemoryOffset unchanged, which callers
        /// turn into Stop.
        /// </summary>
        bool Skip(int byteCount)
        {
            if (MemoryWindow.Move(byteCount) != byteCount)
                return false;

            CurrentMemoryOffset = CurrentMemoryOffset + byteCount;
            return true;
        }

        /// <summary>
        /// Calls Dispose(false), which releases nothing. Only Dispose() clears the card and window
        /// references and suppresses finalization.
        /// </summary>
        ~ToolboxResolverDirectoryManager()
        {
            Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            if (disposing)
            {
                RouterCard = null;
                MemoryWindow = null;
            }
        }

        #endregion
    }
}
