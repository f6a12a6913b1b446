using System;
using System.Diagnostics;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.RouterCard;
using PRIRORA.UtilsLib;

namespace RouterCard {
    internal sealed class AssistantQueueGroupAttribute : IDisposable {
        #region Fields

        private const ComponentManagerGroupAttribute RackInfoEnd = (ComponentManagerGroupAttribute)5;

        private const ComponentManagerGroupAttribute GpiWordsEnd = (ComponentManagerGroupAttribute)7;

        private const ComponentManagerGroupAttribute StatusWordsEnd = (ComponentManagerGroupAttribute)13;

        private const ComponentManagerGroupAttribute RackNameOffset = (ComponentManagerGroupAttribute)20;

        private const ComponentManagerGroupAttribute HeaderEnd = (ComponentManagerGroupAttribute)30;

        private const ComponentManagerGroupAttribute AdcNamesOffset = (ComponentManagerGroupAttribute)190;

        private const ComponentManagerGroupAttribute DacNamesOffset = (ComponentManagerGroupAttribute)510;

        private const ComponentManagerGroupAttribute DacNamesEnd = (ComponentManagerGroupAttribute)830;

        private Card041 routerCard;

        private MemoryWindow memoryWindow;

        private ComponentManagerGroupAttribute currentMemoryOffset;

        private bool isProcessing;

        #endregion

        #region Constructors

        public AssistantQueueGroupAttribute(Card041 routerCard) {
            PriroraAssert.Assert(routerCard != null, @"routerCard != null");
            RouterCard = routerCard;
        }

        #endregion

        #region Constructed parsers

        public Card041 RouterCard {
            get { return routerCard; }
            set { routerCard = value; }
        }

        #endregion

        #region Non-constructed parsers

        private MemoryWindow MemoryWindow {
            get { return memoryWindow; }
            set { memoryWindow = value; }
        }

        private ComponentManagerGroupAttribute CurrentMemoryOffset {
            get { return currentMemoryOffset; }
            set { currentMemoryOffset = value; }
        }

        private CardDriver GetHostedCard(int index) {
            CardDriver[] hostedCards = RouterCard.HostedIOCards;
            if (hostedCards.Length <= index)
                return null;

            return hostedCards[index];
        }

        private bool IsProcessing {
            get { return isProcessing; }
            set { isProcessing = value; }
        }

        #endregion

        #region Public members

        public bool ShowTreeNode(MemoryWindow window, ComponentManagerGroupAttribute startOffset) {
            try {
                CurrentMemoryOffset = startOffset;
                MemoryWindow = window;
                IsProcessing = true;

                if (!RouterCard.IsActive) {
                    if (!RouterCard.AllocateXmlFileAndAttachConnection(MemoryWindow))
                        return false;
                    uint[] memory = MemoryWindow.GetMemory();
                    MemoryWindow = new MemoryWindow(memory, 0, (uint)memory.Length);
                    CurrentMemoryOffset = ComponentManagerGroupAttribute.handlerCount;
                }

                if (ReadHeader() == ReadResult.Stop)
                    return true;
                if (ReadCardWords(0, ComponentManagerGroupAttribute.keywords, ComponentManagerGroupAttribute.namesPosition) ==
                    ReadResult.Stop)
                    return true;
                if (ReadCardWords(1, ComponentManagerGroupAttribute.timerSet, ComponentManagerGroupAttribute.outputToken) ==
                    ReadResult.Stop)
                    return true;
                if (ReadAdcNames() == ReadResult.Stop)
                    return true;
                ReadDacNames();
                return true;
            } finally {
                IsProcessing = false;
                MemoryWindow = null;
                CurrentMemoryOffset = ComponentManagerGroupAttribute.handlerCount;
            }
        }

        #endregion

        #region Private Memory resolvation

        private ReadResult ReadHeader() {
            if (CurrentMemoryOffset >= HeaderEnd)
                return ReadResult.Continue;
            while (CurrentMemoryOffset < RackInfoEnd) {
                switch (CurrentMemoryOffset) {
                case ComponentManagerGroupAttribute.handlerCount:
                    RouterCard.RackType = MemoryWindow.GetCurrent().GetWord();
                    goto case ComponentManagerGroupAttribute.propStoreLength;
                case ComponentManagerGroupAttribute.generatorList:
                    RouterCard.RackId = MemoryWindow.GetCurrent().GetWord();
                    goto case ComponentManagerGroupAttribute.propStoreLength;
                case ComponentManagerGroupAttribute.propStoreLength:
                case ComponentManagerGroupAttribute.rootUri:
                case ComponentManagerGroupAttribute.lockList:
                    if (!Skip(1))
                        return ReadResult.Stop;
                    break;
                default:
                    throw new ApplicationException("Unexpected memory offset");
                }
            }
            while (CurrentMemoryOffset < GpiWordsEnd) {
                switch (CurrentMemoryOffset) {
                case ComponentManagerGroupAttribute.namesHeader:
                    if (ReadGpiWord(gpiDriver => gpiDriver.OutputsWord) !=
                        ReadResult.Continue)
                        return ReadResult.Stop;
                    break;
                case ComponentManagerGroupAttribute.captionPosition:
                    if (ReadGpiWord(gpiDriver => gpiDriver.InputsWord) !=
                        ReadResult.Continue)
                        return ReadResult.Stop;
                    break;
                default:
                    throw new ApplicationException("Unexpected memory offset");
                }
            }
            if (CurrentMemoryOffset < RackNameOffset) {
                while (CurrentMemoryOffset < StatusWordsEnd) {
                    switch (CurrentMemoryOffset) {
                    case ComponentManagerGroupAttribute.timerMap: {
                        ushort word = MemoryWindow.GetCurrent().GetWord();
                        RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got card return status {0}", word);
                        break;
                    }
                    case ComponentManagerGroupAttribute.variablePosition: {
                        ushort firmwareVersion = MemoryWindow.GetCurrent().GetWord();
                        RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got rack firmware Id {0}", firmwareVersion);
                        RouterCard.FirmwareVersion = firmwareVersion;
                        break;
                    }
                    case ComponentManagerGroupAttribute.optionsCount: {
                        ushort status = MemoryWindow.GetCurrent().GetWord();
                        RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 0 status {0}", status);
                        CardDriver ioCard = GetHostedCard(0);
                        if (ioCard != null)
                            ioCard.IsFitted = status != 0;
                        break;
                    }
                    case ComponentManagerGroupAttribute.lineToken: {
                        ushort firmwareVersion = MemoryWindow.GetCurrent().GetWord();
                        RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 0 firmware Id {0}", firmwareVersion);
                        CardDriver ioCard = GetHostedCard(0);
                        if (ioCard != null)
                            ioCard.FirmwareVersion = firmwareVersion;
                        break;
                    }
                    case ComponentManagerGroupAttribute.variableList: {
                        ushort status = MemoryWindow.GetCurrent().GetWord();
                        RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 1 status {0}", status);
                        CardDriver ioCard = GetHostedCard(1);
                        if (ioCard != null)
                            ioCard.IsFitted = status != 0;
                        break;
                    }
                    case ComponentManagerGroupAttribute.previousPropStore: {
                        ushort firmwareVersion = MemoryWindow.GetCurrent().GetWord();
                        RouterCard.Trace.TraceEvent(TraceEventType.Verbose, 0, "Got I/O card 1 firmware Id {0}", firmwareVersion);
                        CardDriver ioCard = GetHostedCard(1);
                        if (ioCard != null)
                            ioCard.FirmwareVersion = firmwareVersion;
                        break;
                    }
                    }
                    if (!Skip(1))
                        return ReadResult.Stop;
                }
                if (!Skip(RackNameOffset - CurrentMemoryOffset))
                    return ReadResult.Stop;
            }
            if (CurrentMemoryOffset >= RackNameOffset) {
                ushort amount = RouterCard.NameInMemory.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                if (MemoryWindow.Remaining == 0)
                    return ReadResult.Stop;
                CurrentMemoryOffset += amount;
            }
            return ReadResult.Continue;
        }

        private ReadResult ReadGpiWord(
            Func<GpiIODriver, WordInMemory> selectWord) {
            GpiIODriver handler = RouterCard.GpiIODriver;
            if (handler != null) {
                WordInMemory slot = selectWord(handler);
                if (slot != null) {
                    slot.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                    if (MemoryWindow.Remaining == 0)
                        return ReadResult.Stop;
                    CurrentMemoryOffset++;
                    return ReadResult.Continue;
                }
            }
            if (!Skip(1))
                return ReadResult.Stop;
            return ReadResult.Continue;
        }

        private ReadResult ReadCardWords(
            int cardIndex, ComponentManagerGroupAttribute lastOffset,
            ComponentManagerGroupAttribute endOffset) {
            CardDriver[] hostedCards = RouterCard.HostedIOCards;
            CardDriver anios = hostedCards.Length > cardIndex ? hostedCards[cardIndex] : null;
            if (anios == null) {
                if (CurrentMemoryOffset < endOffset && !Skip(endOffset - CurrentMemoryOffset))
                    return ReadResult.Stop;
            } else
                while (CurrentMemoryOffset <= lastOffset) {
                    WordInMemory word;
                    if (anios.WordsInMemory.TryGetValue((uint)CurrentMemoryOffset, out word))
                        word.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                    else
                        MemoryWindow.Move(1);
                    if (MemoryWindow.Remaining == 0)
                        return ReadResult.Stop;
                    CurrentMemoryOffset++;
                }
            return ReadResult.Continue;
        }

        private ReadResult ReadAdcNames() {
            while (CurrentMemoryOffset < DacNamesOffset) {
                uint adcIdx = (uint)(CurrentMemoryOffset - AdcNamesOffset) / 10;
                NameStringInMemory acb = RouterCard.AnalogueIO?.GetAdcName(adcIdx);
                if (acb == null) {
                    int move = DacNamesOffset - CurrentMemoryOffset;
                    if (MemoryWindow.Move(move) != move)
                        return ReadResult.Stop;
                    CurrentMemoryOffset += move;
                    continue;
                }
                ushort amount = acb.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                if (MemoryWindow.Remaining == 0)
                    return ReadResult.Stop;
                CurrentMemoryOffset += amount;
            }
            return ReadResult.Continue;
        }

        private ReadResult ReadDacNames() {
            while (CurrentMemoryOffset < DacNamesEnd) {
                uint dacIdx = (uint)(CurrentMemoryOffset - DacNamesOffset) / 10;
                NameStringInMemory dac = RouterCard.AnalogueIO?.GetDacName(dacIdx);
                if (dac == null)
                    return ReadResult.Stop;
                ushort amount = dac.HandleMemoryChanged(MemoryWindow, (uint)CurrentMemoryOffset);
                if (MemoryWindow.Remaining == 0)
                    return ReadResult.Stop;
                CurrentMemoryOffset += amount;
            }
            return ReadResult.Continue;
        }

        private bool Skip(int count) {
            if (MemoryWindow.Move(count) != count) {
                return false;
            }
            CurrentMemoryOffset += count;
            return true;
        }

        #endregion

        #region Disposer

        ~AssistantQueueGroupAttribute() {
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing) {
            if (disposing) {
                RouterCard = null;
                MemoryWindow = null;
            }
        }

        #endregion

        #region Nested type: ReadResult

        private enum ReadResult {
            Continue,
            Stop
        }

        #endregion
    }
}
