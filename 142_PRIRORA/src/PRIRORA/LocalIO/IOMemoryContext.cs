/*
 * Supplies the memory-access settings for one IO memory controller, taken from the audio engine
 * singleton by index: UTF-16 text, 1024-unit blocks from offset 0, no daisy-chain element, and the
 * internal IO driver's trace source.
 */
using PRIRORA.AudioEngineLib;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.Severity;
using System.Text;

namespace PRIRORA.LocalIO
{
	internal sealed class IOMemoryContext : IMemoryContext
	{
		private readonly MemoryController memoryController;

		private readonly ReaderWriter accessor;

		public static AudioEngine Engine
		{
			get
			{
				return AudioEngine.Instance;
			}
		}

		public ReaderWriter Accessor
		{
			get
			{
				return this.accessor;
			}
		}

		public IOMemoryContext(int index)
		{
			// Set before the accessor is built, since the ReaderWriter is handed this context
			// while it is constructed.
			this.memoryController = IOMemoryContext.Engine.GetIOMemoryController(index);
			this.accessor = new ReaderWriter(this);
		}

		public Encoding TextEncoding
		{
			get
			{
				return Encoding.Unicode;
			}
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

		public MemoryController MemoryController
		{
			get
			{
				return this.memoryController;
			}
		}

		IDaisyChainable IMemoryContext.DaisyChainElement
		{
			get
			{
				return null;
			}
		}

		public SeverityTraceSource Trace
		{
			get
			{
				return InternalIODriver.Trace;
			}
		}
	}
}
