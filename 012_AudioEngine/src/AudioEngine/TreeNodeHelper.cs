using PRIRORA.AudioEngineLib;
using PRIRORA.DspIO;

namespace AudioEngine
{
	/// <summary>
	/// Output connection.
	/// </summary>
	internal sealed class TreeNodeHelper : CoreInput
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="TreeNodeHelper"/> class.
		/// </summary>
		/// <param name="outputCollection">Index of the connection.</param>
		internal TreeNodeHelper(int outputCollection)
			: base(outputCollection)
		{
		}

		/// <summary>
		/// Gets output Slot for signal audio interconnection.
		/// </summary>
		/// <value>The output Slot.</value>
		/// <returns>An integer.</returns>
		public override int OutputSlot
		{
			get
			{
				if (!IsConnected)
				{
					return DefaultOutputSlot;
				}
				// The engine slot is IO_START_SLOT offset by the connected index, so slot index 3
				// maps to IO_START_SLOT + 3.
				return (int)FixedRoutes.IO_START_SLOT + ConnectedSlotIndex;
			}
		}

		/// <summary>
		/// Gets the default output Slot.
		/// </summary>
		/// <value>The default output Slot.</value>
		/// <returns>An integer.</returns>
		public override int DefaultOutputSlot
		{
			get
			{
				// When there is no connection, the output slot falls back to the SILENCE route
				// value.
				return FixedRoutes.SILENCE;
			}
		}
	}
}
