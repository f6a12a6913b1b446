/*
 * Holds two independent sets of 64 route-name view models, one for inputs and one for outputs, and
 * takes the ADC, DAC and RENSAVIA groups from their leading entries. BuildAssignerControls then
 * registers the input groups and the output groups as two separately numbered assigner sections.
 * Each control receives its section name and a running index.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UIFramework.Assigner;

namespace ViewModel
{
    /// <summary>
    /// All groups are fixed in the constructor, and the private setters keep them from being
    /// replaced afterwards.
    /// </summary>
    internal sealed class RouteNamesAssignerSet
    {
        private IEnumerable<RouteNamesAssignerControlViewModel> adcRouteNames;

        private IEnumerable<RouteNamesAssignerControlViewModel> dacRouteNames;

        private IEnumerable<RouteNamesAssignerControlViewModel> rensaviaInputRouteNames;

        private IEnumerable<RouteNamesAssignerControlViewModel> rensaviaOutputRouteNames;

        private IEnumerable<RouteNamesAssignerControlViewModel> allRouteNamesAssignerControlViewModels;

        /// <summary>
        /// Both arrays hold 64 entries, but only the first 24 of each are handed out as ADC/RENSAVIA or
        /// DAC/RENSAVIA routes. All 128 still appear in AllRouteNamesAssignerControlViewModels.
        /// </summary>
        public RouteNamesAssignerSet()
        {
            // Two separate calls give inputs and outputs different instances, so changing an input
            // route name leaves every output untouched.
            var vols = CreateRouteNames();
            var others = CreateRouteNames();
            AllRouteNamesAssignerControlViewModels = PRIRORA.UtilsLib.Enumerables.Flatten(vols, others);
            // One enumerator is shared by both Takes so RENSAVIA inputs continue after the 16 ADC
            // entries (elements 17–24) rather than restarting at the first element.
            using (IEnumerator<RouteNamesAssignerControlViewModel> enumerator = vols.AsEnumerable().GetEnumerator())
            {
                AdcRouteNames = PRIRORA.UtilsLib.EnumeratorExtensions.Take(enumerator, 16);
                RensaviaInputRouteNames = PRIRORA.UtilsLib.EnumeratorExtensions.Take(enumerator, 8);
            }
            // Same split for outputs: 16 DAC entries, then 8 RENSAVIA outputs from the same position
            // onward.
            using (IEnumerator<RouteNamesAssignerControlViewModel> enumerator2 = others.AsEnumerable().GetEnumerator())
            {
                DacRouteNames = PRIRORA.UtilsLib.EnumeratorExtensions.Take(enumerator2, 16);
                RensaviaOutputRouteNames = PRIRORA.UtilsLib.EnumeratorExtensions.Take(enumerator2, 8);
            }
        }

        public IEnumerable<RouteNamesAssignerControlViewModel> AdcRouteNames { get => adcRouteNames; private set => adcRouteNames = value; }

        public IEnumerable<RouteNamesAssignerControlViewModel> DacRouteNames { get => dacRouteNames; private set => dacRouteNames = value; }

        public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaInputRouteNames { get => rensaviaInputRouteNames; private set => rensaviaInputRouteNames = value; }

        public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaOutputRouteNames { get => rensaviaOutputRouteNames; private set => rensaviaOutputRouteNames = value; }

        public IEnumerable<RouteNamesAssignerControlViewModel> AllRouteNamesAssignerControlViewModels { get => allRouteNamesAssignerControlViewModels; private set => allRouteNamesAssignerControlViewModels = value; }

        /// <summary>
        /// Each call builds a fresh array of 64 new view models; the range values only set the
        /// count.
        /// </summary>
        private static RouteNamesAssignerControlViewModel[] CreateRouteNames() => Enumerable.ToArray(Enumerable.Select(Enumerable.Range(1, 0x40), index => new RouteNamesAssignerControlViewModel()));

        /// <summary>
        /// The input and output sections each get their own child scope, so both number their
        /// controls from 1.
        /// </summary>
        public void BuildAssignerControls(AssignerScope scope)
        {
            BuildSection(scope, PRIRORA.UtilsLib.Enumerables.Flatten(AdcRouteNames, RensaviaInputRouteNames), "Input Route Names");
            BuildSection(scope, PRIRORA.UtilsLib.Enumerables.Flatten(DacRouteNames, RensaviaOutputRouteNames), "Output Route Names");
        }

        /// <summary>
        /// The parameter uses the base type AssignerControlViewModel, and the route-name lists are
        /// accepted through IEnumerable covariance.
        /// </summary>
        private static void BuildSection(AssignerScope scope, IEnumerable<AssignerControlViewModel> controls, string name)
        {
            var assignerScope = new AssignerScope(scope);
            // Indices are 1-based and follow enumeration order: ADC 1–16, then RENSAVIA 17–24.
            assignerScope.Index = 1;
            // The child scope is disposed only after every control in the section has been built
            // with it.
            using (assignerScope)
            {
                foreach (var assignerControlViewModel in controls)
                {
                    assignerControlViewModel.BuildAssignerControl(assignerScope, name);
                    // The index is raised after each build, so the first control sees 1 and the
                    // 24th sees 24. An empty list builds nothing and leaves the index at 1.
                    assignerScope.Index += 1;
                }
            }
        }
    }
}
