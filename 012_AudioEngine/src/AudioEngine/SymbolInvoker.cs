/*
 * Copies data blocks pushed by the DSP connection into one of several memory objects. When live
 * DSP is on, the constructor hands AllocateTemplate to the connection as a callback. Each message
 * from the active connection carries a memory index, bank, address and length, which are read in
 * that order and range-checked before the data goes through a shared buffer to that memory's
 * UpdateMemory.
 */
using System;

namespace AudioEngine
{
    internal class SymbolInvoker
    {
        private readonly ContextProvider[] parentName;
        private readonly PRIRORA.AudioEngineLib.DspConnections lastSyncObject;
        private readonly uint[] nextWrapper;

        public SymbolInvoker(PRIRORA.AudioEngineLib.DspConnections parentName, ContextProvider[] lastSyncObject)
        {
            this.lastSyncObject = parentName;
            this.parentName = lastSyncObject;
            // Shared buffer of 2048 entries reused by every message; the address check limits
            // length to 1024, so any accepted block fits.
            nextWrapper = new uint[1024 * 2];
            if (Options.Options.UsesLiveDsp)
            {
                this.lastSyncObject.DetachDirectory(77, AllocateTemplate);
            }
        }

        private void AllocateTemplate(FileService parentName)
        {
            if (lastSyncObject.MessageSourceIsActiveConnection(parentName.JoinOutline))
            {
                int memoryNum = parentName.FreeProject();
                int bank = parentName.FreeProject();
                int address = parentName.FreeProject();
                int length = parentName.FreeProject();
                // memoryNum must index the array given to the constructor; a value outside it
                // throws instead of being skipped.
                if (memoryNum < 0 || memoryNum >= this.parentName.Length)
                {
                    throw new ArgumentException(
                        "IOMemoryPushManager: HandlePushMessage memoryNum out of range");
                }
                // The check is written as address > 1024 - length, so no address + length sum is
                // formed. For example, address 1000 with length 30 fails because 1000 > 994, while
                // length 24 passes and ends exactly at 1024.
                if (address < 0 || length < 0 || address > 1024 - length)
                {
                    throw new ArgumentException(
                        "IOMemoryPushManager: HandlePushMessage address + length out of range");
                }
                ContextProvider memory = this.parentName[memoryNum];
                // ExitContext gets the length and the shared buffer, and UpdateMemory then
                // receives the same buffer and length for the chosen bank and address.
                parentName.ExitContext(length, nextWrapper);
                memory.UpdateMemory(bank, address, length, nextWrapper);
            }
        }
    }
}
