/*
 * Abstract BlockOfMemory that passes null and zero to the base constructor. It answers every
 * memory-change notification with 1 and leaves MaxWords for subclasses to supply.
 */
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IODevice.Memory
{
    abstract class LineSerializerConditionInfo : BlockOfMemory
    {
        protected LineSerializerConditionInfo()
            : base(null, 0)
        {
        }

        public override ushort HandleMemoryChanged(MemoryWindow memoryWindow, uint localAddress)
        {
            return 1;
        }

        public abstract override ushort MaxWords
        {
            get;
        }
    }
}
