/*
 * Supplies the memory context for one internal IO memory controller, which it looks up by index
 * from the audio engine singleton. It fixes the settings callers read from it: Unicode text, a
 * block size of 1024 with block offset 0, and no daisy-chain element. Tracing goes to the internal
 * IO driver's trace source. The reader/writer is built around this same context, so it works with
 * these settings.
 */
using PRIRORA.IODevice.Memory;
using PRIRORA.LocalIO.Properties;

using PRIRORA.AudioEngineLib;
using PRIRORA.IODevice;
using PRIRORA.Severity;

using System.Text;

namespace LocalIO
{
  internal sealed class IOMemoryContext : IMemoryContext
  {
    private readonly PRIRORA.IODevice.Memory.MemoryController memoryController;

    private readonly PRIRORA.IODevice.Memory.ReaderWriter readerWriter;

    public IOMemoryContext(int index)
    {
      this.memoryController = Engine.GetIOMemoryController(index);
      // The controller is assigned first, so the context already holds it when it is passed to the
      // reader/writer.
      this.readerWriter = new ReaderWriter(this);
    }

    public static PRIRORA.AudioEngineLib.AudioEngine Engine
    {
      get { return PRIRORA.AudioEngineLib.AudioEngine.Instance; }
    }

    public PRIRORA.IODevice.Memory.ReaderWriter MemoryReaderWriter
    {
      get { return this.readerWriter; }
    }

    public System.Text.Encoding TextEncoding { get { return Encoding.Unicode; } }
    public uint BlockSize { get { return 1024; } }

    public uint BlockOffset { get { return 0; } }

    public PRIRORA.IODevice.Memory.MemoryController MemoryController
    {
      get { return this.memoryController; }
    }

    /// <summary>
    /// Null is returned here because this context is never linked into a daisy chain.
    /// </summary>
    IDaisyChainable IMemoryContext.DaisyChainElement { get { return null; } }

    public PRIRORA.Severity.SeverityTraceSource Trace
    {
      get { return global::PRIRORA.LocalIO.InternalIODriver.Trace; }
    }
  }
}
