namespace AudioEngine
{
	internal sealed class DspCoreInput : PRIRORA.DspIO.CoreInput
	{
		#region Constructor

		/// <summary>
		/// Creates a new CoreInput
		/// </summary>
		/// <param name = "index">Index passed to the base input</param>
		internal DspCoreInput(int index) : base(index)
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// When not connected the output slot falls back to the silence route; otherwise it is the
		/// fixed IO start slot offset by the connected slot index, e.g. start 40 and index 3 give
		/// 43.
		/// </summary>
		public override int OutputSlot
		{
			get
			{
				if (!IsConnected)
				{
					return DefaultOutputSlot;
				}
				return PRIRORA.AudioEngineLib.FixedRoutes.IO_START_SLOT + ConnectedSlotIndex;
			}
		}

		public override int DefaultOutputSlot => PRIRORA.AudioEngineLib.FixedRoutes.SILENCE;

		#endregion
	}
}
