/*
 * Turns a tree of reference tokens into parallel control and function group trees. AddChildren
 * visits a group token's children in order. A single token adds its control and function to the
 * current pair of groups. A nested group token creates an inner pair, attaches them to the current
 * groups and recurses into its own children.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;

namespace UIFramework.Assignment
{
    internal static class ReferenceTokenExtensions
    {
        public static void AddChildren(this GroupReferenceToken groupToken, ControlGroup controlGroup, FunctionGroup functionGroup)
        {
            foreach (var token in groupToken.Children)
            {
                Add(token, controlGroup, functionGroup);
            }
        }

        /// <summary>
        /// Tokens that are neither single nor group tokens are skipped without error.
        /// </summary>
        private static void Add(this ReferenceToken token, ControlGroup controlGroup, FunctionGroup functionGroup)
        {
            if (token is SingleReferenceToken singleToken)
            {
                Add(singleToken, controlGroup, functionGroup);
            }
            else if (token is GroupReferenceToken groupToken)
            {
                Add(groupToken, controlGroup, functionGroup);
            }
        }

        private static void Add(this SingleReferenceToken token, ControlGroup controlGroup, FunctionGroup functionGroup)
        {
            controlGroup.AddControl(token.ControlId);
            // A placeholder id replaces a missing function, so every control added here is matched
            // by one function entry.
            functionGroup.AddFunction(token.FunctionId ?? GroupBuilder.NoFunctionId);
        }

        private static void Add(this GroupReferenceToken token, ControlGroup controlGroup, FunctionGroup functionGroup)
        {
            ControlGroup innerControlGroup = new ControlGroup(token.ControlGroupId, AssignerControlLocation.Tool);
            // A group token built without a function-group id passes null here.
            FunctionGroup innerFunctionGroup = new FunctionGroup(token.FunctionGroupId);

            controlGroup.AddControlGroup(innerControlGroup);
            functionGroup.AddFunctionGroup(innerFunctionGroup);

            token.AddChildren(innerControlGroup, innerFunctionGroup);
        }
    }
}
