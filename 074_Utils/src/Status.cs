namespace PRIRORA.UtilsLib
{
	/// <summary>
	/// Status values.
	/// </summary>
	public enum Status
	{
		/// <summary>
		/// Empty is the default value, zero, of an unset Status.
		/// </summary>
		Empty,

		Ok,

		NoTraces,

		NoLogging,

		Code4,

		Code5,

		Code6,

		Code7,

		Code8
	}
}
