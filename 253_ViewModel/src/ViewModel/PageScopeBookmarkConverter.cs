/*
 * Creates two sets of 64 route-name view models, one for inputs and one for outputs. It exposes
 * named slices of each set as the ADC, DAC and RENSAVIA groups. The constructor does all of this
 * setup once, and the properties afterwards only hand out the results. DisconnectPage later walks
 * the grouped slices and asks each view model to build its assigner control. It does this inside a
 * fresh child scope, one for inputs and one for outputs, with each scope numbered from 1.
 */
using System.Linq;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace ViewModel
{
    sealed class PageScopeBookmarkConverter
    {
        public PageScopeBookmarkConverter()
        {
            // Each call makes new instances, so the input and output sets share no view model
            // objects.
            var inputs = CreateRouteNames();
            var outputs = CreateRouteNames();
            // Built from both full arrays, so it also holds the elements that fall into no group,
            // unlike the four slices below.
            AllRouteNamesAssignerControlViewModels = Enumerables.Flatten<RouteNamesAssignerControlViewModel>(inputs, outputs);
            // One enumerator is shared so the second Take continues where the first stopped:
            // inputs 0-15 are ADC, 16-23 are RENSAVIA. Elements 24-63 fall into no group.
            using (var enumerator = inputs.AsEnumerable().GetEnumerator())
            {
                AdcRouteNames = enumerator.Take(16);
                RensaviaInputRouteNames = enumerator.Take(8);
            }

            // Same split for outputs: 0-15 DAC, 16-23 RENSAVIA.
            using (var enumerator = outputs.AsEnumerable().GetEnumerator())
            {
                DacRouteNames = enumerator.Take(16);
                RensaviaOutputRouteNames = enumerator.Take(8);
            }
        }
        public System.Collections.Generic.IEnumerable<RouteNamesAssignerControlViewModel> AdcRouteNames
        {
            get { return adcRouteNames; }
            private set { adcRouteNames = value; }
        }
        public System.Collections.Generic.IEnumerable<RouteNamesAssignerControlViewModel> DacRouteNames
        {
            get { return dacRouteNames; }
            private set { dacRouteNames = value; }
        }
        public System.Collections.Generic.IEnumerable<RouteNamesAssignerControlViewModel> RensaviaInputRouteNames
        {
            get { return rensaviaInputRouteNames; }
            private set { rensaviaInputRouteNames = value; }
        }
        public System.Collections.Generic.IEnumerable<RouteNamesAssignerControlViewModel> RensaviaOutputRouteNames
        {
            get { return rensaviaOutputRouteNames; }
            private set { rensaviaOutputRouteNames = value; }
        }
        public System.Collections.Generic.IEnumerable<RouteNamesAssignerControlViewModel> AllRouteNamesAssignerControlViewModels
        {
            get { return allRouteNames; }
            private set { allRouteNames = value; }
        }
        /// <summary>
        /// The Range value is ignored and only fixes the count, giving 64 fresh default view models
        /// per call.
        /// </summary>
        static private RouteNamesAssignerControlViewModel[] CreateRouteNames() =>
            System.Linq.Enumerable.Range(1, 64)
                                  .Select(index => new RouteNamesAssignerControlViewModel())
                                  .ToArray();
        /// <summary>
        /// Creates two sibling child scopes under parentScope, inputs first, each with its own
        /// numbering starting at 1.
        /// </summary>
        public void DisconnectPage(AssignerScope parentScope)
        {
            // Inputs are numbered in order ADC then RENSAVIA, so RENSAVIA input 1 gets index 17.
            BuildRouteNames(parentScope, Enumerables.Flatten<RouteNamesAssignerControlViewModel>(AdcRouteNames, RensaviaInputRouteNames), "Input Route Names");
            BuildRouteNames(parentScope, Enumerables.Flatten<RouteNamesAssignerControlViewModel>(DacRouteNames, RensaviaOutputRouteNames), "Output Route Names");
        }

        /// <summary>
        /// Index starts at 1 and is raised after each build, so the nth control is built with Index
        /// n. For outputs, the last DAC control gets 16 and the last RENSAVIA output gets 24. Every
        /// element must be an AssignerControlBuilderViewModel or the cast throws. The child scope
        /// is disposed when the loop ends.
        /// </summary>
        static private void BuildRouteNames(AssignerScope parentScope, System.Collections.Generic.IEnumerable<AssignerControlViewModel> controls, string name)
        {
            using (var assignerScope = new AssignerScope(parentScope) { Index = 1 })
            {
                foreach (var assignerControlViewModel in controls)
                {
                    ((AssignerControlBuilderViewModel)assignerControlViewModel).BuildAssignerControl(assignerScope, name);
                    assignerScope.Index++;
                }
            }
        }
        /// <summary>
        /// Backing fields, assigned only in the constructor.
        /// </summary>
        private System.Collections.Generic.IEnumerable<RouteNamesAssignerControlViewModel> adcRouteNames;
        private System.Collections.Generic.IEnumerable<RouteNamesAssignerControlViewModel> dacRouteNames;
        private System.Collections.Generic.IEnumerable<RouteNamesAssignerControlViewModel> rensaviaInputRouteNames;
        private System.Collections.Generic.IEnumerable<RouteNamesAssignerControlViewModel> rensaviaOutputRouteNames;
        private System.Collections.Generic.IEnumerable<RouteNamesAssignerControlViewModel> allRouteNames;
    }
}
