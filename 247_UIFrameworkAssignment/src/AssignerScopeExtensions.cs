/*
 * Extension methods that build control, control-group, function and function-group ids from an
 * assigner scope, copying the scope's regularity, regular flag and index into each new id so that
 * every id made from one scope shares those three values.
 */
using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace UIFramework.Assignment
{
    internal static class AssignerScopeExtensions
    {
        /// <summary>
        /// The scope's name prefix goes in front of the given name, so controls created in the same
        /// scope share a common leading part.
        /// </summary>
        public static ControlId CreateControlId(this AssignerScope scope, string name)
        {
            return new ControlId(scope.NamePrefix + name, scope.Regularity, scope.Regular, scope.Index);
        }
        public static ControlGroupId CreateControlGroupId(this AssignerScope scope, string name = "")
        {
            return new ControlGroupId(scope.NamePrefix + name, scope.Regularity, scope.Regular, scope.Index);
        }
        public static NetworkFunctionId CreateFunctionId(this AssignerScope scope, string name, AssignerFunctionLocation location = AssignerFunctionLocation.After)
        {
            return new NetworkFunctionId(name, scope.Regularity, scope.Regular, scope.Index, location);
        }
        public static FunctionGroupId CreateFunctionGroupId(this AssignerScope scope, string name = "")
        {
            return new FunctionGroupId(scope.NamePrefix + name, scope.Regularity, scope.Regular, scope.Index);
        }
    }
}
