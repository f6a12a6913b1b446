using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
	/// <summary>
	/// A special interface used for returning a fullyqualified name from a pared emumeration type like an enum.
	/// </summary>
	public interface IConvertsToFunctionGroupId
	{
		/// <summary>
		/// Returns the fully qualified name of a function group.
		/// </summary>
		/// <returns>
		/// The fully qualified name of a function group.
		/// </returns>
		FunctionGroupId ToFunctionGroupId(string functionGroupName);
	}
}
