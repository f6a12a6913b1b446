/*
 * Builds control, control-group, function and function-group identifiers from an AssignerScope:
 * each extension method pairs a name with the scope's Regularity, Regular and Index, so
 * identifiers made from one scope share those three values.
 */
using System;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace UIFramework.Assignment
{
    internal static class AddinContextPartitionOptions
    {

        public static ControlId TogglePlugin(
            this AssignerScope scope, 
            string name)
        {
            return new ControlId(
                scope.NamePrefix + name, 
                scope.Regularity, 
                scope.Regular, 
                scope.Index);
        }

        /// <summary>
        /// With the default empty name, the group identifier's name is the scope's NamePrefix
        /// alone; RebuildPath below works the same way.
        /// </summary>
        public static ControlGroupId SaveStream(
            this AssignerScope scope, 
            string name = "")
        {
            return new ControlGroupId(
                scope.NamePrefix+name, 
                scope.Regularity, 
                scope.Regular, 
                scope.Index);
        }
        /// <summary>
        /// Unlike the other three methods, the name goes in without the scope's NamePrefix, and the
        /// location, RelativeName by default, is passed on with it.
        /// </summary>
        public static NetworkFunctionId ChangeMemory(
            this AssignerScope scope, 
            string name, 
            AssignerFunctionLocation location = AssignerFunctionLocation.RelativeName)
        {
            return new NetworkFunctionId(
                name, 
                scope.Regularity, 
                scope.Regular, 
                scope.Index, 
                location);
        }
        public static FunctionGroupId RebuildPath(
            this AssignerScope scope, 
            string name = "")
        {
            return new FunctionGroupId(
                scope.NamePrefix+name,
                scope.Regularity,
                scope.Regular,
                scope.Index);
        }
    }
}
