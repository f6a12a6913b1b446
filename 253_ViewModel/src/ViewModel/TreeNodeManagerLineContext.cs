/*
 * Builds two arrays of 64 route-name controls, one for inputs and one for outputs. It exposes each
 * array whole and as named ADC/DAC and RENSAVIA slices, then writes those slices into an assigner
 * scope. The constructor sets every property. SaveReference then reads the slices, giving inputs
 * (ADC then RENSAVIA) and outputs (DAC then RENSAVIA) each their own child scope numbered from 1.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace ViewModel
{
    /// <summary>
    /// Holds the route-name controls for inputs and outputs, split into ADC, DAC and RENSAVIA groups for
    /// writing in two sections.
    /// </summary>
    internal sealed class TreeNodeManagerLineContext
    {
        public TreeNodeManagerLineContext()
        {
            var adcRouteNames = CreateRouteNames();
            var dacRouteNames = CreateRouteNames();
            // Spans both full arrays, 128 controls, including those the 16- and 8-item slices
            // below never take.
            AllRouteNamesAssignerControlViewModels = Enumerables.Flatten(
                adcRouteNames, dacRouteNames);
            // Both Take calls read from this one enumerator, so the RENSAVIA input names are drawn from
            // the same array, after the ADC names.
            using (var adc = adcRouteNames.AsEnumerable().GetEnumerator())
            {
                AdcRouteNames = adc.Take(16);
                RensaviaInputRouteNames = adc.Take(8);
            }
            // The same single-enumerator sharing applies to the DAC and RENSAVIA output names.
            using (var dac = dacRouteNames.AsEnumerable().GetEnumerator())
            {
                DacRouteNames = dac.Take(16);
                RensaviaOutputRouteNames = dac.Take(8);
            }
        }

        /// <summary>
        /// Range only fixes the count and its index is ignored, so each call returns 64 new,
        /// distinct controls.
        /// </summary>
        private static RouteNamesAssignerControlViewModel[] CreateRouteNames()
            => Enumerable.Range(1, 64)
                .Select(index => new RouteNamesAssignerControlViewModel())
                .ToArray();

        public void SaveReference(AssignerScope parentScope)
        {
            BuildAssignerControls(parentScope, Enumerables.Flatten(AdcRouteNames, RensaviaInputRouteNames),
                          "Input Route Names");
            BuildAssignerControls(parentScope, Enumerables.Flatten(DacRouteNames, RensaviaOutputRouteNames),
                          "Output Route Names");
        }

        private static void BuildAssignerControls(
            AssignerScope parentScope,
            IEnumerable<AssignerControlViewModel> routeNamesViewModels,
            string sectionName)
        {
            // A fresh scope per section restarts numbering at 1, so input and output controls are
            // indexed independently.
            using (var scope = new AssignerScope(parentScope) { Index = 1 })
            {
                // The cast throws InvalidCastException if any element is not an
                // AssignerControlBuilderViewModel.
                foreach (var assignerControlViewModel in
                         routeNamesViewModels)
                {
                    ((AssignerControlBuilderViewModel)assignerControlViewModel)
                        .BuildAssignerControl(scope, sectionName);
                    // Incremented after each build, so a section of 16 plus 8 controls uses
                    // indices 1 to 24.
                    scope.Index++;
                }
            }
        }

        public IEnumerable<RouteNamesAssignerControlViewModel>
            AdcRouteNames { get; private set; }

        public IEnumerable<RouteNamesAssignerControlViewModel>
            DacRouteNames { get; private set; }

        public IEnumerable<RouteNamesAssignerControlViewModel>
            RensaviaInputRouteNames { get; private set; }

        public IEnumerable<RouteNamesAssignerControlViewModel>
            RensaviaOutputRouteNames { get; private set; }

        public IEnumerable<RouteNamesAssignerControlViewModel>
            AllRouteNamesAssignerControlViewModels { get; private set; }
    }
}
