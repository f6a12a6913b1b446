/*
 * Small LINQ and builder shortcuts over group ids and specifiers. The conversions are lazy
 * Selects: each enumeration calls ToFunctionGroupId again. The static using of
 * FunctionGroupSwapper lets SwapFunctionGroupIdPair be named unqualified. The AddFunctionTwice
 * overloads call AddFunction twice with the same arguments and return the group from the second
 * call.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using static PRIRORA.AssignerGroups.FunctionGroupSwapper;

namespace PRIRORA.AssignerGroups
{
    public static class GroupBuilderExtensionMethods
    {
        #region Public Methods

        public static IEnumerable<FunctionGroupId> ToFunctionGroupIds(this IEnumerable<IConvertsToFunctionGroupId> sourceEnumerable, string functionGroupName)
        {
            return sourceEnumerable.Select(f => f.ToFunctionGroupId(functionGroupName));
        }

        public static IEnumerable<SwapFunctionGroupIdPair> ToSwapFunctionGroupIdPairs(this IEnumerable<IConvertsToFunctionGroupId> sourceEnumerable,
                                        string parentFunctionGroupName, string newContainedFunctionGroupName)
        {
            // Both ids come from the same source item: the first under the parent group name, the
            // second under the new contained group name.
            return sourceEnumerable.Select(f => new SwapFunctionGroupIdPair(f.ToFunctionGroupId(parentFunctionGroupName), f.ToFunctionGroupId(newContainedFunctionGroupName)));
        }

        public static FunctionGroup BuildSpecifiedFunctionGroup(this FunctionGroupSpecifier specifier, string functionGroupName)
        {
            // The group is built from the specifier's id alone and starts with no functions added
            // here.
            return new FunctionGroup(specifier.ToFunctionGroupId(functionGroupName));
        }

        public static ControlGroup BuildSpecifiedControlGroup(this ControlGroupSpecifier specifier, string controlGroupName)
        {
            return new ControlGroup(specifier.ToControlGroupId(controlGroupName));
        }

        public static FunctionGroup AddFunctionTwice(this FunctionGroup functionGroup, string functionName, AssignerRegularity? regularity = null, int? regular = null, int? index = null)
        {
            functionGroup.AddFunction(functionName, regularity, regular, index);
            return functionGroup.AddFunction(functionName, regularity, regular, index);
        }

        public static FunctionGroup AddFunctionTwice(this FunctionGroup functionGroup, FunctionId functionId)
        {
            functionGroup.AddFunction(functionId);
            return functionGroup.AddFunction(functionId);
        }

        #endregion
    }
}
