/*
 * Creates two separate sets of 64 route-name view models, one for the input side and one for the
 * output side. It exposes slices of them as Adc, Dac, Rensavia input and Rensavia output route
 * names, plus a combined view built from both whole arrays. Everything is built once in the
 * constructor, so the slice properties and the combined property refer to the same instances.
 * BuildAssignerControls then puts the Adc and Rensavia input slices into one assigner group and
 * the Dac and Rensavia output slices into another, numbering the controls within each group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace ViewModel {
    internal sealed class ConverterRouteNames {
        private IEnumerable<RouteNamesAssignerControlViewModel> adcRouteNames;
        private IEnumerable<RouteNamesAssignerControlViewModel> dacRouteNames;
        private IEnumerable<RouteNamesAssignerControlViewModel> rensaviaInputRouteNames;
        private IEnumerable<RouteNamesAssignerControlViewModel> rensaviaOutputRouteNames;
        private IEnumerable<RouteNamesAssignerControlViewModel> allRouteNames;

        public ConverterRouteNames() {
            // Two separate calls give each side its own instances, so no entry on the input side
            // is the same object as an entry on the output side.
            RouteNamesAssignerControlViewModel[] sourceOutputName = CreateRouteNames();
            RouteNamesAssignerControlViewModel[] outputToken = CreateRouteNames();

            // This is built from both whole arrays rather than from the four slices, so it can
            // include entries that none of the slice properties expose.
            AllRouteNamesAssignerControlViewModels = Enumerables.Flatten(
                sourceOutputName, outputToken);
            // Both Take calls on the input side share this one enumerator, Adc first and Rensavia
            // input second, and the using block disposes it after both slices are taken.
            using (IEnumerator<RouteNamesAssignerControlViewModel> sourceOutputNameEnum = sourceOutputName.AsEnumerable().GetEnumerator()) {
                AdcRouteNames = sourceOutputNameEnum.Take(16);
                RensaviaInputRouteNames = sourceOutputNameEnum.Take(8);
            }
            // The output side uses the same scheme: Dac first, then Rensavia output, from one
            // shared enumerator.
            using (IEnumerator<RouteNamesAssignerControlViewModel> outputTokenEnum = outputToken.AsEnumerable().GetEnumerator()) {
                DacRouteNames = outputTokenEnum.Take(16);
                RensaviaOutputRouteNames = outputTokenEnum.Take(8);
            }
        }

        public IEnumerable<RouteNamesAssignerControlViewModel> AdcRouteNames {
            get { return adcRouteNames; }
            private set { adcRouteNames = value; }
        }

        public IEnumerable<RouteNamesAssignerControlViewModel> DacRouteNames {
            get { return dacRouteNames; }
            private set { dacRouteNames = value; }
        }

        public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaInputRouteNames {
            get { return rensaviaInputRouteNames; }
            private set { rensaviaInputRouteNames = value; }
        }

        public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaOutputRouteNames {
            get { return rensaviaOutputRouteNames; }
            private set { rensaviaOutputRouteNames = value; }
        }

        public IEnumerable<RouteNamesAssignerControlViewModel> AllRouteNamesAssignerControlViewModels {
            get { return allRouteNames; }
            private set { allRouteNames = value; }
        }

        /// <summary>
        /// ToArray runs the query once, so each element is created a single time; a deferred query
        /// would make new, unrelated instances on every enumeration.
        /// </summary>
        private static RouteNamesAssignerControlViewModel[] CreateRouteNames() {
            return (
                from arrayIndex in Enumerable.Range(1, 64)
                select new RouteNamesAssignerControlViewModel()
            ).ToArray();
        }

        /// <summary>
        /// Each group gets its own child scope, so numbering restarts at 1 for the output group.
        /// </summary>
        public void BuildAssignerControls(AssignerScope scope) {
            BuildAssignerGroup(scope,
                Enumerables.Flatten(AdcRouteNames,
                    RensaviaInputRouteNames),
                "Input Route Names");

            BuildAssignerGroup(scope,
                Enumerables.Flatten(DacRouteNames,
                    RensaviaOutputRouteNames),
                "Output Route Names");
        }

        private static void BuildAssignerGroup(AssignerScope parentScope,
            IEnumerable<AssignerControlViewModel> controls, string groupName) {
            // The child scope of parentScope holds this group, and Index starts at 1; the using
            // block disposes the scope after the last control.
            using (AssignerScope arrayIndexGroup = new AssignerScope(parentScope) {
                Index = 1
            }) {
                // The foreach casts each element to AssignerControlBuilderViewModel, so an element
                // of any other type throws InvalidCastException.
                foreach (AssignerControlBuilderViewModel channel in controls) {
                    channel.BuildAssignerControl(arrayIndexGroup, groupName);
                    // Index advances after each control, so numbering runs on across both slices:
                    // with 16 Adc entries and 8 Rensavia input entries, the controls get indices 1
                    // to 24.
                    arrayIndexGroup.Index += 1;
                }
            }
        }
    }
}
