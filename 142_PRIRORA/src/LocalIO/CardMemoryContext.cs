/*
 * Supplies the memory settings of one IO card. The constructor takes that card's memory controller
 * from the audio engine singleton and wraps this context in a ReaderWriter, while block size,
 * offset, text encoding and trace source are fixed values.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.IODevice.Memory;

namespace LocalIO;

/// <summary>
/// Memory context of an IO card.
/// </summary>
internal sealed class CardMemoryContext :
  IMemoryContext
{
  private readonly PRIRORA.IODevice.Memory.MemoryController memoryController;

  private readonly PRIRORA.IODevice.Memory.ReaderWriter readerWriter;

  public CardMemoryContext(int cardIndex)
  {
    this.memoryController = Engine.GetIOMemoryController(cardIndex);
    // The controller is assigned first, so it is already set if the ReaderWriter reads it from
    // this context while it is being built.
    this.readerWriter = new ReaderWriter(this);
  }

  public static AudioEngine Engine
  {
    get { return AudioEngine.Instance; }
  }

  public PRIRORA.IODevice.Memory.ReaderWriter MemoryReaderWriter
  {
    get
    {
      return this.readerWriter;
    }
  }

  public System.Text.Encoding TextEncoding
  {
    get { return System.Text.Encoding.Unicode; }
  }

  public uint BlockSize
  {
    get
    {
      return 1024u;
    }
  }

  public uint BlockOffset
  {
    get
    {
      return 0u;
    }
  }

  public PRIRORA.IODevice.Memory.MemoryController MemoryController
  {
    get
    {
      return this.memoryController;
    }
  }

  PRIRORA.IODevice.IDaisyChainable PRIRORA.IODevice.Memory.IMemoryContext.DaisyChainElement
  {
    get { return null; }
  }

  public PRIRORA.Severity.SeverityTraceSource Trace
  {
    get
    {
      return PRIRORA.LocalIO.InternalIODriver.Trace;
    }
  }
}
