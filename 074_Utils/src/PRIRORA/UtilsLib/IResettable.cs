namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// Can be reset and released.
	/// </summary>
	public interface IResettable
	{
		/// <summary>
		/// Resets the instance.
		/// </summary>
		void Reset();

		/// <summary>
		/// Releases the instance.
		/// </summary>
		void Free();
	}
}
