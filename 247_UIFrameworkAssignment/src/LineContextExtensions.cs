/*
 * Mirrors a tree of line contexts into control groups and function groups. A control context adds
 * its control id to the current control group and its function id to the current function group,
 * while a nested group context creates a new pair of groups, attaches it to the current pair and
 * recurses into its own children. Contexts of any other type are skipped.
 */
using PRIRORA.AssignerGroups;

namespace UIFramework.Assignment {
    internal static class LineContextExtensions {
        /// <summary>
        /// Adds all Controls and Functions to the specified ControlGroups and FunctionGroups.
        /// </summary>
        public static void AddChildrenToGroups(this ControlGroupLineContext context, ControlGroup controlGroup, FunctionGroup functionGroup) {
            foreach(var item in context.Children) {
                item.AddToGroups(controlGroup, functionGroup);
            }
        }

        private static void AddToGroups(this LineContext context, ControlGroup controlGroup, FunctionGroup functionGroup) {
            if (context is ControlLineContext control)
                control.AddToGroups(controlGroup, functionGroup);
            else if (context is ControlGroupLineContext group)
                group.AddToGroups(controlGroup, functionGroup);
        }

        private static void AddToGroups(this ControlLineContext context, ControlGroup controlGroup, FunctionGroup functionGroup) {
            controlGroup.AddControl(context.ControlId);
            // Substituting NoFunctionId for a missing function means each control added here also
            // adds one function entry, so the two groups grow in step.
            functionGroup.AddFunction(context.FunctionId ?? GroupBuilder.NoFunctionId);
        }

        private static void AddToGroups(this ControlGroupLineContext context, ControlGroup controlGroup, FunctionGroup functionGroup) {
            var control = new ControlGroup(context.ControlGroupId);
            var function = new FunctionGroup(context.FunctionGroupId);

            controlGroup.AddControlGroup(control);
            functionGroup.AddFunctionGroup(function);

            // Recursion goes one level deeper for each nested group context.
            context.AddChildrenToGroups(control, function);
        }
    }
}
