/*
 * Implements IWritesMemory so that array writes and string writes return false without touching
 * memory. Only the single-word WriteMemory overload is left for subclasses to implement.
 */
using PRIRORA.IODevice.Memory;
using PRIRORA.IODevice;

namespace PRIRORA.IODevice.Memory
{
    abstract class TemplateEditorConditionInfo : IWritesMemory
    {
        public bool WriteMemory(uint address, ushort[] data)
        {
            return false;
        }

        public bool WriteStringToMemory(uint address, string theString, ushort maxWords, StringWriteStyles styles)
        {
            return false;
        }

        public abstract bool WriteMemory(uint address, ushort theInt);
    }
}
