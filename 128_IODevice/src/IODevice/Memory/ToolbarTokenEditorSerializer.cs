/*
 * Provides an abstract IWritesMemory base where derived classes implement only single-word
 * WriteMemory, and the array and string writes return false.
 */
using System;
using System.Security;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Utils;

// ReSharper disable once CheckNamespace

namespace PRIRORA.IODevice.Memory
{
    internal abstract class ToolbarTokenEditorSerializer : IWritesMemory
    {
        protected ToolbarTokenEditorSerializer()
        {
        }

        /// <summary>
        /// The data array is never passed to the single-word overload, so overriding that overload
        /// leaves this result false.
        /// </summary>
        public bool WriteMemory(UInt32 address, ushort[] data)
        {
            return false;
        }

        public bool WriteStringToMemory(uint address, String theString, ushort maxWords, StringWriteStyles styles)
        {
            return false;
        }

        public abstract bool WriteMemory(UInt32 address, ushort theInt);
    }
}
