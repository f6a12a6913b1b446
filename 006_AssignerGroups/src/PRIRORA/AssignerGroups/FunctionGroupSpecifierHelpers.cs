/*
 * Adds an extension that copies a FunctionGroupId's regularity, regular and index into a
 * FunctionGroupSpecifier, dropping the name.
 */
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups {
	public static class FunctionGroupSpecifierHelpers {
		public static FunctionGroupSpecifier GetFunctionGroupSpecifier(this FunctionGroupId functionGroupId) {
			return new FunctionGroupSpecifier(functionGroupId.Regularity, functionGroupId.Regular, functionGroupId.Index);
		}
	}
}
