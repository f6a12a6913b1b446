/*
 * Extension methods that tie an assigner control view model to a network function and feed an
 * AssignerScope to loaders and control builders. Each scope method hands back the same scope it
 * was given, so calls can be chained. Assignment goes through the shared TheAssigner instance and
 * only happens once the view model has built its control.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;

namespace PRIRORA.UIFramework.Assigner
{
    public static class Extensions
    {
        public static bool AssignControlToFunction(this AssignerControlViewModel viewModel, NetworkFunctionId directlyAssignedFunctionId)
        {
            // Without a built control there is no ControlId to assign, so nothing is sent and
            // false is returned.
            if (viewModel.HasBuiltControl)
            {
                AssignerLib.Assigner.TheAssigner.AssignById(viewModel.ControlId, directlyAssignedFunctionId);
                return true;
            }
            return false;
        }

        public static void BuildAutomaticControlAndAssign(this AssignerControlViewModel viewModel, NetworkFunctionId directlyAssignedFunctionId)
        {
            // The control is built with an automatic-regularity scope and an empty name. The bool
            // from the following assignment is discarded, so the caller cannot tell whether the
            // assignment was made.
            viewModel.BuildAssignerControl(new AssignerScope() { Regularity = AssignerRegularity.PerAutomatic }, string.Empty);
            AssignControlToFunction(viewModel, directlyAssignedFunctionId);
        }

        public static AssignerScope Load(this AssignerScope scope, IEnumerable<ILoadsInAssignerScope> scopeLoadables)
        {
            foreach (ILoadsInAssignerScope loadable in scopeLoadables)
            {
                loadable.LoadInScope(scope);
            }
            return scope;
        }

        public static AssignerScope Load(this AssignerScope scope, params ILoadsInAssignerScope[] scopeLoadables)
        {
            foreach (ILoadsInAssignerScope loadable in scopeLoadables)
            {
                loadable.LoadInScope(scope);
            }
            return scope;
        }

        public static AssignerScope ExtendAndLoad(this AssignerScope scope, Dictionary<string, ILoadsInAssignerScope> loadableByScopeNamePrefixExtension)
        {
            foreach (var loaderByName in loadableByScopeNamePrefixExtension)
            {
                // Each loader receives the scope extended by its own key, while the method returns
                // the scope it was given rather than any extended one.
                loaderByName.Value.LoadInScope(scope.Extend(loaderByName.Key));
            }
            return scope;
        }

        public static AssignerScope BuildAssignerControl(this AssignerScope scope, 
                                                        IBuildsAssignerControl builder, 
                                                        string controlName)
        {
            builder.BuildAssignerControl(scope, controlName);
            return scope;
        }

        public static AssignerScope BuildAssignerControls(this AssignerScope scope,
                                                        Dictionary<IBuildsAssignerControl, string> controlNameByBuilder)
        {
            foreach (var buildersByControlName in controlNameByBuilder)
            {
                // Builders are the dictionary keys, so each builder runs once, though two builders
                // may share a control name.
                buildersByControlName.Key.BuildAssignerControl(scope, buildersByControlName.Value);
            }
            return scope;
        }
    }
}
