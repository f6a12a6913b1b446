/*
 * Base for memory blocks that pass null and zero to the BlockOfMemory constructor and leave
 * MaxWords to each subclass.
 */
using System;
using PRIRORA.IODevice.Memory;


namespace PRIRORA.IODevice.Memory
{
    internal abstract class ServerScopeGroupAttribute : BlockOfMemory
    {
        // <==============    INHERITED IMemoryObject  ==============>
        public abstract override ushort MaxWords { get; }


        // <==============    CONSTRUCTORS & DE-CONSTRUCTORS  ==============>
        protected ServerScopeGroupAttribute() : base(null, 0)
        {
        }


        // <==============    ASYNCHRONOUS HANDLERS  ==============>
        public override ushort HandleMemoryChanged(MemoryWindow memoryWindow, uint localAddress)
        {
            // Returns 1 whichever window or address changed; neither argument is read.
            return 1;
        }

    }

}
