using System.Diagnostics;

namespace PRIRORA.IODevice.Memory
{
	/// <summary>
	///   A word whose value is locked: Whenever the device holds another value, the locked
	///   value is written back.
	/// </summary>
	public sealed class RegistryStack : SymbolToken
	{
		/// <summary>
		/// The locked value; it never changes after construction and is what gets written back.
		/// </summary>
		private readonly ushort pathInitialized; //Value already in hardware

		/// <summary>
		///   Initializes a new instance of the <see cref="RegistryStack" /> class.
		/// </summary>
		/// <param name="context"> The context. </param>
		/// <param name="address"> The address. </param>
		/// <param name="state"> The locked value. </param>
		public RegistryStack(ReferenceTree context, uint address, ushort state)
			: base(context, address)
		{
			pathInitialized = state;
		}

		/// <summary>
		///   Gets value stored in the associated device attached to this object, representing
		///   the bit field word
		/// </summary>
		/// <returns> </returns>
		public override ushort ChangeNetwork
		{
			get { return pathInitialized; }
		}

		/// <summary>
		///   Sets the value.
		/// </summary>
		/// <param name="newValue"> The new value. </param>
		protected override void SortBitmap(ushort newValue)
		{
			// Matching values need no write, which avoids writing a word that is already correct.
			if (newValue == pathInitialized)
			{
				//No change required
				return;
			}

			//Write always required since IODevice might have changed/be outdated
			if (!CleanTemplate())
			{
				Context.Trace.TraceEvent(TraceEventType.Warning, 0, "Unable to correct word at locked address {0}", AttachProcess);
				return;
			}

			Context.Trace.TraceEvent(TraceEventType.Warning, 0, "Corrected word at locked address {0}", AttachProcess);
		}
	}
}
