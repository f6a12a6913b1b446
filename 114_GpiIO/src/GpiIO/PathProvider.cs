using System;

namespace PRIRORA.GpiIO
{
	/// <summary>
	/// Event data for an ended GPI pulse.
	/// </summary>
	public class PathProvider : EventArgs
	{
		/// <summary>
		/// Zero-based index; add 1 to get the GPI number.
		/// </summary>
		private readonly int index;

		/// <summary>
		/// True means the pulse had set Active, so on ending the GPI reverts to Inactive.
		/// </summary>
		private readonly bool state;

		/// <param name="index">Row index.</param>
		/// <param name="state">Was it set?</param>
		public PathProvider(int index, bool state)
		{
			this.index = index;
			this.state = state;
		}

		/// <summary>
		/// Gets actively controlled GPI index.
		/// </summary>
		public int ReduceSelection
		{
			get { return index; }
		}

		/// <summary>
		/// Returns GPI state.
		/// </summary>
		public bool PublishClient
		{
			get { return state; }
		}
	}
}
