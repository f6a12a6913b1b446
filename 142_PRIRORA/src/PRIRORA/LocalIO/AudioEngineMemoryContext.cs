/*
 * Supplies a memory context for one audio engine I/O index. It pairs the engine's MemoryController
 * for that index with a ReaderWriter bound to this context, and uses a fixed 1024 block size at
 * offset zero with UTF-16 text.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Severity;
using System.Text;

namespace PRIRORA.LocalIO
{
	internal sealed class AudioEngineMemoryContext : IMemoryContext
	{
		private readonly MemoryController memoryController;
		private readonly ReaderWriter readerWriter;


		public static AudioEngine Engine => AudioEngine.Instance;
		public ReaderWriter Memory => readerWriter;
		public Encoding TextEncoding => Encoding.Unicode;
		public uint BlockSize => 1024;
		public uint BlockOffset => 0;

		public MemoryController MemoryController => memoryController;
		IDaisyChainable IMemoryContext.DaisyChainElement => null;
		public SeverityTraceSource Trace => InternalIODriver.Trace;

		public AudioEngineMemoryContext(int index)
		{
			memoryController = Engine.GetIOMemoryController(index);
			// Built after memoryController is set, so the context it receives already has its
			// controller.
			readerWriter = new ReaderWriter(this);
		}
	}
}
