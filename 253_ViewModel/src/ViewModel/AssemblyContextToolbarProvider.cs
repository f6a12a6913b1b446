/*
 * Builds two arrays of 64 route-name view models, one for the input side and one for the output
 * side, and splits each array into an analogue set and a RENSAVIA set. OpenCondition walks each
 * side's two sets in order and has each view model build its assigner control inside a numbered
 * group. A fresh copy of the scope is used for each group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
namespace ViewModel
{
    internal sealed class AssemblyContextToolbarProvider
    {
        public AssemblyContextToolbarProvider()
        {
            // Each call returns a new array, so the input and output sides never share view model
            // instances.
            var adcRouteNames = RegisterTreeNode();
            var dacRouteNames = RegisterTreeNode();
            AllRouteNamesAssignerControlViewModels = Enumerables.Flatten(adcRouteNames, dacRouteNames);
            // Both Take calls read from one enumerator, so the RENSAVIA set continues where the first
            // set stops. Swapping the two lines would swap which array entries each property
            // receives.
            using (var enumerator = adcRouteNames.AsEnumerable().GetEnumerator())
            {
                AdcRouteNames = enumerator.Take(16);
                RensaviaInputRouteNames = enumerator.Take(8);
            }
            using (var enumerator = dacRouteNames.AsEnumerable().GetEnumerator())
            {
                DacRouteNames = enumerator.Take(16);
                RensaviaOutputRouteNames = enumerator.Take(8);
            }
        }

        public IEnumerable<RouteNamesAssignerControlViewModel> AdcRouteNames { get; private set; }

        public IEnumerable<RouteNamesAssignerControlViewModel> DacRouteNames { get; private set; }

        public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaInputRouteNames { get; private set; }

        public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaOutputRouteNames { get; private set; }

        public IEnumerable<RouteNamesAssignerControlViewModel> AllRouteNamesAssignerControlViewModels { get; private set; }

        private static RouteNamesAssignerControlViewModel[] RegisterTreeNode()
        {
            // Range(1, 64) only sets the count. The index value is ignored, and each element is a
            // separate new instance.
            return Enumerable.Range(1, 64)
                .Select(a => new RouteNamesAssignerControlViewModel()).ToArray();
        }

        public void OpenCondition(AssignerScope scope)
        {
            // Analogue names come first, so in each group they take numbers 1–16 and the RENSAVIA names
            // take 17–24.
            ResolveOutline(scope, Enumerables.Flatten(AdcRouteNames, RensaviaInputRouteNames), "Input Route Names");
            ResolveOutline(scope, Enumerables.Flatten(DacRouteNames, RensaviaOutputRouteNames), "Output Route Names");
        }

        private static void ResolveOutline(AssignerScope scope, IEnumerable<AssignerControlViewModel> controls, string groupName)
        {
            // Working on a copy leaves the caller's scope Index unchanged and restarts numbering
            // at 1 for each group. The copy is disposed once the group is built.
            using (var copy = new AssignerScope(scope) { Index = 1 })
            {
                // The cast throws InvalidCastException for any element that does not derive from
                // AssignerControlBuilderViewModel.
                foreach (var assignerControlViewModel in controls)
                {
                    ((AssignerControlBuilderViewModel)assignerControlViewModel).BuildAssignerControl(copy, groupName);
                    // Incrementing after the build gives the first control Index 1, the second
                    // Index 2, and so on.
                    copy.Index++;
                }
            }
        }
    }
}
