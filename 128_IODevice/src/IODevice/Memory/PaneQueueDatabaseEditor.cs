/*
 * Abstract memory block built through base(null, 0); subclasses supply MaxWords, and every change
 * notification returns 1 without inspecting the window or address.
 */
using PRIRORA.IODevice.Memory;

namespace PRIRORA.IODevice.Memory {
  abstract class PaneQueueDatabaseEditor : BlockOfMemory {
    public abstract override ushort MaxWords { get; }

	protected PaneQueueDatabaseEditor() : base(null, 0) { }

    public override ushort HandleMemoryChanged(MemoryWindow memoryWindow, uint localAddress) {
      return 1;
    }
  }
}
