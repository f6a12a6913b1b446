using System;
using PRIRORA.Severity;

namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	///   Base class for I/O device memory locations, allowing a device configuration or
	///   control memory to be exposed via a C# property.
	/// </summary>
	/// <design>
	///   <para>This is essentially a pointer to device memory: Defining an address in memory
	///   (I/O base address of device) and the size of the memory. Constructors need to be
	///   protected.</para>
	/// </design>
	public abstract class RegistryFactory : ActivatorQueue, BookmarkTable
	{
		/// <summary>
		/// Fixed at construction; every read and write through the context targets this address.
		/// </summary>
		private readonly uint baseAddress;
		private ReferenceTree services;

		/// <summary>
		///   Initializes a new instance of the <see cref="RegistryFactory" /> class.
		/// </summary>
		/// <param name="context"> The context. </param>
		/// <param name="address"> The address in device memory where this register is located. </param>
		protected RegistryFactory(ReferenceTree context, uint address)
		{
			Context = context;
			baseAddress = address;
		}

		/// <summary>
		///   Gets the access type.
		/// </summary>
		public abstract ushort EditConfig { get; }

		/// <summary>
		///   Interface to services such as tracing and I/O.
		/// </summary>
		public ReferenceTree Context
		{
			// Null after disposal, so every accessor below checks it before use.
			get { return services; }
			private set { services = value; }
		}

		/// <summary>
		///   Base address of this piece of memory.
		/// </summary>
		public uint AttachProcess
		{
			get { return baseAddress; }
		}

		/// <summary>
		///   Gets the tracer.
		/// </summary>
		/// <value> The tracer. </value>
		public SeverityTraceSource Trace
		{
			get
			{
				ReferenceTree context = Context;

				// A disposed or context-less location yields no tracer rather than throwing.
				if (context == null)
				{
					return null;
				}

				return context.Trace;
			}
		}

		/// <summary>
		///   Gets the memory reader.
		/// </summary>
		/// <value> The memory reader. </value>
		public QueueSerializer OrderWindow
		{
			get
			{
				ReferenceTree context = Context;

				if (context == null)
				{
					return null;
				}

				return context.MemoryReader;
			}
		}

		/// <summary>
		///   Gets a value indicating whether [can write to memory].
		/// </summary>
		/// <value> <c>true</c> if [can write to memory]; otherwise, <c>false</c>. </value>
		public bool JoinVector
		{
			get
			{
				ReferenceTree context = Context;

				// False when there is no context, so a disposed location never writes.
				return context != null && context.CanWriteToMemory;
			}
		}

		/// <summary>
		///   Gets the memory writer.
		/// </summary>
		/// <value> The memory writer. </value>
		public BuilderConverter UncheckPackage
		{
			get
			{
				ReferenceTree context = Context;

				if (context == null)
				{
					return null;
				}

				return context.MemoryWriter;
			}
		}

		/// <summary>
		///   Reads this memory location from a window of device memory.
		/// </summary>
		/// <param name="deviceMemory"> The device memory window. </param>
		/// <param name="address"> The address. </param>
		/// <returns> </returns>
		public abstract ushort EditClient(PageLoader deviceMemory, uint address);

		/// <summary>
		///   Shows the toolbar.
		/// </summary>
		/// <param name="deviceState"> State of the device. </param>
		/// <param name="cachedState"> State of the cached. </param>
		/// <returns> </returns>
		public static bool ShowToolbar(ushort[] deviceState, ushort[] cachedState)
		{
			// Only the overlapping prefix is compared; extra entries in the longer array are
			// ignored, and two empty arrays report no difference.
			for (int idx = 0; idx < deviceState.Length && idx < cachedState.Length; idx++)
			{
				if (deviceState[idx] != cachedState[idx])
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		///   Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing"> true to release both managed and unmanaged resources; false to release only unmanaged resources. </param>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// Dropping the context makes the reader, writer and tracer accessors return
					// null afterwards.
					Context = null;
				}
			}
			finally
			{
				// Runs in finally so base cleanup happens even if clearing the context throws.
				base.Dispose(disposing);
			}
		}

		/// <summary>
		///   Interface to services such as tracing and I/O.
		/// </summary>
		public interface ReferenceTree
		{
			/// <summary>
			///   Shared tracer
			///   //NOTE: Avoid dependency to other layers
			/// </summary>
			SeverityTraceSource Trace { get; }

			/// <summary>
			///   Gets whether this is safe to write to device memory (May depend on user level)
			/// </summary>
			bool CanWriteToMemory { get; }

			/// <summary>
			///   Gets the object that can perform reads to device memory
			/// </summary>
			QueueSerializer MemoryReader { get; }

			/// <summary>
			///   Gets the object that allows writing to device memory
			/// </summary>
			BuilderConverter MemoryWriter { get; }
		}
	}
}
