/*
 * Extension methods that add network-located functions and controls to a group. Any regularity,
 * regular or index left null is filled from the group's own id, each part on its own, and the
 * group itself is returned so that calls can be chained. Functions and controls default to the
 * Here location.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerGroups
{
    public static class GroupBuilderNetworkLocationHelpers
    {
        #region Public Methods

        public static FunctionGroup AddFunction(this FunctionGroup functionGroup, string functionName,
                                                AssignerRegularity? regularity = null, int? regular = null,
                                                int? index = null, AssignerFunctionLocation location = AssignerFunctionLocation.Here)
        {
            // For example, on a group whose id is (PerConsole, 2, 0), AddFunction("Gain", index:
            // 5) adds NetworkFunctionId("Gain", PerConsole, 2, 5, Here).
            functionGroup.AddFunction(new NetworkFunctionId(functionName, regularity ?? functionGroup.Id.Regularity, regular ?? functionGroup.Id.Regular,
                index ?? functionGroup.Id.Index, location));

            return functionGroup;
        }

        /// <summary>
        /// The function takes the group's own regularity, regular and index.
        /// </summary>
        public static FunctionGroup AddFunction(this FunctionGroup functionGroup, string functionName, AssignerFunctionLocation location)
        {
            return functionGroup.AddFunction(functionName, null, null, null, location);
        }

        public static FunctionGroup AddFunctionTwice(this FunctionGroup functionGroup, string functionName, 
            AssignerFunctionLocation location, AssignerRegularity? regularity = null, int? regular = null, int? index = null)
        {
           // Both calls build equal ids from the same arguments; the value returned is the group
           // itself, as with every method here.
           functionGroup.AddFunction(functionName, regularity, regular, index, location);
           return functionGroup.AddFunction(functionName, regularity, regular, index, location);
        }

        public static ControlGroup AddControl(this ControlGroup controlGroup, string controlName,
                                              AssignerRegularity? regularity = null, int? regular = null,
                                              int? index = null, AssignerControlLocation location = AssignerControlLocation.Here)
        {
            // Null parts come from the control group's id exactly as for functions, e.g. a group
            // at (PerConsole, 1, 3) and a control given only a name get (PerConsole, 1, 3, Here).
            controlGroup.AddControl(new NetworkControlId(controlName, 
                regularity ?? controlGroup.Id.Regularity, regular ?? controlGroup.Id.Regular, index ?? controlGroup.Id.Index, location));
            
            return controlGroup;
        }

        #endregion
    }
}
