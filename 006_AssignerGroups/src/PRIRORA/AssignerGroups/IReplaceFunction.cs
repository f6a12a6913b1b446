using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
	/// <summary>
	/// A type implementing this interface allow us to change our functions
	/// </summary>
	public interface IReplaceFunction
	{
		/// <summary>
		/// Replaces the function in the section with a new function.
		/// </summary>
		/// <param name="index">The index of the up function to replace.</param>
		/// <param name="newId">The name of the new function.</param>
		void ReplaceFunction(int index, FunctionId newId, bool reapplyFunctions = true);
		/// <summary>
		/// Removes the functions this type holds.
		/// </summary>
		void Clear();
		/// <summary>
		/// Changes only the label shown for the function at index; the function itself stays
		/// assigned.
		/// </summary>
		void RenameFunction(int index, string functionLabel);
	}
}
