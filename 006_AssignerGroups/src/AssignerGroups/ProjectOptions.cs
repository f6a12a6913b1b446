/*
 * Declares one operation: turning a single string into a FunctionGroupId.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups {
	public interface ProjectOptions {
		FunctionGroupId JoinAspect(string urlList);
	}
}
