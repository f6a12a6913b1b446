using PRIRORA.NetworkTypes;

namespace PRIRORA.DisplayUtils.Laws {
	/// <summary>
	/// Two-way mapping between control position and function value. The two conversions are
	/// expected to be inverses within the active range.
	/// </summary>
	public interface ILaw {
		/// <summary>
		/// Convert from control position to function value
		/// </summary>
		/// <param name="controlPosition"></param>
		/// <returns></returns>
		double ControlToFunction(double controlPosition);

		/// <summary>
		/// Convert from function value to control position
		/// </summary>
		/// <param name="functionValue"></param>
		/// <returns></returns>
		double FunctionToControl(double functionValue);

		/// <summary>
		/// Returns whether this law accepts the PrepareEventArgs passed in
		/// </summary>
		/// <param name="prepareEventArgs"></param>
		/// <returns></returns>
		bool UseMe(PrepareEventArgs prepareEventArgs);
	}
}
