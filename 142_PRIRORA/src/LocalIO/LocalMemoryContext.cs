/*
 * Gives a ReaderWriter access to an audio-engine memory controller sized at construction. It
 * exposes fixed 1024-unit blocks starting at offset 0, UTF-16 text, no daisy-chain element, and
 * the internal driver's trace source.
 */
using System.Text;
using PRIRORA.AudioEngineLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.LocalIO;
using PRIRORA.Severity;

namespace LocalIO
{

   /// <summary>
   /// This class implements the <see cref="IMemoryContext"/> interface, so we can pass
   /// it to a <see cref="ReaderWriter"/>.
   /// </summary>
   sealed class LocalMemoryContext : IMemoryContext
   {
      readonly MemoryController memoryController;
      readonly ReaderWriter readerWriter;

      public LocalMemoryContext(int memorySize)
      {
         memoryController = Engine.GetIOMemoryController(memorySize);
         // The controller is assigned before this object is handed to ReaderWriter, so
         // MemoryController is already set when the ReaderWriter can reach it.
         readerWriter = new ReaderWriter(this);
      }

      public static AudioEngine Engine => AudioEngine.Instance;

      public ReaderWriter MemoryReaderWriter => readerWriter;

      public System.Text.Encoding TextEncoding => System.Text.Encoding.Unicode;

      public uint BlockSize => 1024;

      public uint BlockOffset => 0;

      public MemoryController MemoryController => memoryController;

      IDaisyChainable IMemoryContext.DaisyChainElement => null;
 
      public SeverityTraceSource Trace => InternalIODriver.Trace;
   }
}
