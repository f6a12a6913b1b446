using System;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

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
	public abstract class SymbolToken : RegistryFactory
	{
		/// <summary>
		/// Access-type codes; this class reports the memory code through EditConfig.
		/// </summary>
		public const int nextCaption = 2; //Synchronised cache
		public const int nextContainer = 1; //Memory
		/// <summary>
		/// Word width used to enumerate bit positions and to split the word into fields.
		/// </summary>
		public const int wrapperHandle = 16; //bits per register

		/// <summary>
		///   Initializes a new instance of the <see cref="SymbolToken" /> class.
		/// </summary>
		/// <param name="context"> The context. </param>
		/// <param name="address"> The address. </param>
		protected internal SymbolToken(ReferenceTree context, uint address)
			: base(context, address)
		{
		}

		/// <summary>
		///   Gets the access type.
		/// </summary>
		/// <value> The type of the access. </value>
		public override ushort EditConfig
		{
			get { return nextContainer; }
		}

		/// <summary>
		///   Gets the parameters.
		/// </summary>
		/// <value> The parameters. </value>
		public virtual ServerEditor[] OpenConfig
		{
			// Null means no parameters; disposal then has nothing to release.
			get { return null; }
		}

		/// <summary>
		///   Gets the synchronised value.
		/// </summary>
		/// <value> The synchronised value. </value>
		public abstract ushort ChangeNetwork { get; }

		/// <summary>
		///   Stores the synchronised value.
		/// </summary>
		protected virtual void DeployQueue()
		{
			// With write access the cached value is pushed to the device; otherwise the device
			// value is read back into the cache.
			if (JoinVector)
			{
				BuilderConverter writer = UncheckPackage;
				if (writer != null)
				{
					writer.SearchComponent(AttachProcess, ChangeNetwork);
				}
			}
			else
			{
				ushort result;
				if (ReduceNetwork(out result))
				{
					SortBitmap(result);
				}
			}
		}

		/// <summary>
		///   Reduces the synchronised value.
		/// </summary>
		/// <param name="result"> The result. </param>
		public bool ReduceNetwork(out ushort result)
		{
			// Zero is set first because an out parameter must be assigned even when no reader
			// exists.
			result = 0;

			QueueSerializer reader = OrderWindow;
			if (reader == null)
			{
				return false;
			}

			result = reader.SortPlugin(AttachProcess);
			return true;
		}

		/// <summary>
		///   Updates the and takes effect the changes into the device returning the DCommit
		///   delay - This allows to give a effect to all bit fields contained in this word.
		/// </summary>
		/// <param name="deviceMemory"> The device memory window. </param>
		/// <param name="address"> The address. </param>
		public sealed override ushort EditClient(PageLoader deviceMemory, uint address)
		{
			// Only the value at the current window position is used, then the window is advanced
			// by one word.
			ushort value = DialogLayout.PublishClient(deviceMemory.UncheckRegistry());
			deviceMemory.SearchComponent(1);
			SortBitmap(value);
			// Overriding method may be a lot more complex, requiring additional reads / writes and return a value != 1
			return nextContainer;
		}

		/// <summary>
		///   Writes the synchronised value to device memory.
		/// </summary>
		public bool CleanTemplate()
		{
			if (!JoinVector)
			{
				return false;
			}

			BuilderConverter writer = UncheckPackage;
			// Fails when there is no writer or the writer rejects the word; the cache is left
			// unchanged either way.
			if (writer == null || !writer.SearchComponent(AttachProcess, ChangeNetwork))
			{
				return false;
			}

			return true;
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
					// Parameters are released only on explicit disposal, not from a finalizer.
					ServerEditor[] Parameters = OpenConfig;
					if (Parameters != null)
					{
						NetworkAttributeAspectToken.DeployCommand(Parameters);
					}
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		///   Disconnects the solution.
		/// </summary>
		/// <param name="deviceState"> State of the device. </param>
		/// <param name="cachedState"> State of the cached. </param>
		/// <returns> </returns>
		public static int[] DisconnectSolution(ushort deviceState, ushort cachedState)
		{
			// Lists the bit positions, 0 to 15, where the two words differ; for example 0x0005
			// against 0x0004 gives {0}.
			int[] changedBits = Enumerable
				.Range(0, wrapperHandle)
				.Where(bitIndex =>
				       {
					       int mask = 1 << bitIndex;

					       return ((deviceState & mask) != (cachedState & mask));
				       })
				.ToArray();

			return changedBits;
		}

		/// <summary>
		///   Sets the value.
		/// </summary>
		/// <param name="newValue"> The value. </param>
		protected abstract void SortBitmap(ushort newValue);
	}
}
