/*
 * Abstract memory block that hands its base a null first argument and zero, reports 1 for every
 * memory change, and leaves MaxWords to subclasses.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using System;
using PRIRORA.Utils;

namespace PRIRORA.IODevice.Memory
{
    internal abstract class DeviceInfoMemoryResolver : BlockOfMemory
    {
        protected DeviceInfoMemoryResolver() : base(null, 0)
        { }

        public override ushort HandleMemoryChanged(MemoryWindow memoryWindow, uint localAddress)
        {
            return 1;
        }

        public abstract override ushort MaxWords { get; }
    }
}
