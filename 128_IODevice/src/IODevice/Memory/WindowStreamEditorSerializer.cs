/*
 * Provides an abstract BlockOfMemory base built with null and 0 base arguments, leaving MaxWords
 * to derived classes.
 */
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Severity;
using PRIRORA.Utils;
using System;

namespace PRIRORA.IODevice.Memory
{
    internal abstract class WindowStreamEditorSerializer : BlockOfMemory
    {
        protected WindowStreamEditorSerializer() : base(null, 0u)
        {
        }

        /// <summary>
        /// Returns 0x01 for every window and local address, without reading either argument.
        /// </summary>
        public override ushort HandleMemoryChanged(MemoryWindow memoryWindow, uint localAddress)
        {
            return 0x01;
        }

        public abstract override ushort MaxWords { get; }
    }
}
