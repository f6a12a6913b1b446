using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;

namespace ViewModel
{
    internal sealed class TextFileEditorMemoryResolver
    {
        public TextFileEditorMemoryResolver()
        {
            // Each side gets 64 view models, of which only the first 24 (16 analogue plus 8 RENSAVIA)
            // are handed out by the four route-name properties.
            var adcRouteNames = CreateRouteNames();
            var dacRouteNames = CreateRouteNames();

            // The full set of 128 is kept here, including the 40 per side that no route-name
            // property exposes.
            AllRouteNamesAssignerControlViewModels = Enumerables.Flatten(adcRouteNames, dacRouteNames);

            // One enumerator is shared so the second Take continues where the first stopped: items
            // 0-15 go to analogue, 16-23 to RENSAVIA.
            using (var adcEnumerator = adcRouteNames.AsEnumerable().GetEnumerator())
            {
                // Take on the enumerator must consume eagerly; if it deferred, the enumerator
                // would be disposed before these sequences were read.
                AdcRouteNames = adcEnumerator.Take(16);
                RensaviaInputRouteNames = adcEnumerator.Take(8);
            }

            using (var dacEnumator = dacRouteNames.AsEnumerable().GetEnumerator())
            {
                DacRouteNames = dacEnumator.Take(16);
                RensaviaOutputRouteNames = dacEnumator.Take(8);
            }
        }

        public IEnumerable<RouteNamesAssignerControlViewModel> AdcRouteNames { get; private set; }
        public IEnumerable<RouteNamesAssignerControlViewModel> DacRouteNames { get; private set; }
        public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaInputRouteNames { get; private set; }
        public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaOutputRouteNames { get; private set; }

        public IEnumerable<RouteNamesAssignerControlViewModel> AllRouteNamesAssignerControlViewModels { get; private set; }

        private static RouteNamesAssignerControlViewModel[] CreateRouteNames()
        {
            return Enumerable.Range(1, 64).Select(_ => new RouteNamesAssignerControlViewModel()).ToArray();
        }

        public void ListProcess(AssignerScope parentScope)
        {
            BuildAssignerControls(parentScope, Enumerables.Flatten(AdcRouteNames, RensaviaInputRouteNames), "Input Route Names");
            BuildAssignerControls(parentScope, Enumerables.Flatten(DacRouteNames, RensaviaOutputRouteNames), "Output Route Names");
        }

        private static void BuildAssignerControls(AssignerScope parentScope, IEnumerable<AssignerControlViewModel> routeNames, string title)
        {
            // Indices are 1-based and run on across analogue then RENSAVIA, so with 16 analogue entries
            // the first RENSAVIA control gets index 17.
            using (var scope = new AssignerScope(parentScope) { Index = 1 })
            {
                foreach (var routeName in routeNames)
                {
                    routeName.BuildAssignerControl(scope, title);
                    scope.Index += 1;
                }
            }
        }
    }
}
