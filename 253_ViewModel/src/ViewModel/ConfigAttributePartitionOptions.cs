/*
 * Creates two arrays of 64 route name controls, one for inputs and one for outputs, and splits the
 * start of each array into named sections: 16 ADC or DAC controls followed by 8 rensavia controls.
 * Each pair of sections shares one enumerator, so given that Take advances it, the rensavia
 * section continues at the 17th control instead of restarting at the first. ConnectNode builds the
 * input sections and then the output sections, each under one control name with consecutive
 * indices starting at 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace ViewModel
{
    internal sealed class ConfigAttributePartitionOptions
    {
        public ConfigAttributePartitionOptions()
        {
            var inputControls = CreateRouteNameControls();
            var outputControls = CreateRouteNameControls();

            // All route name controls of both arrays, including those outside the four sections.
            AllRouteNamesAssignerControlViewModels = new[] { inputControls, outputControls }.Flatten();

            using (var enumerator = inputControls.AsEnumerable().GetEnumerator())
            {
                AdcRouteNames = enumerator.Take(16);
                RensaviaInputRouteNames = enumerator.Take(8);
            }

            using (var enumerator = outputControls.AsEnumerable().GetEnumerator())
            {
                DacRouteNames = enumerator.Take(16);
                RensaviaOutputRouteNames = enumerator.Take(8);
            }
        }

        /// <summary>
        ///     Route name controls for adc output section.
        /// </summary>
        public IEnumerable<RouteNamesAssignerControlViewModel> AdcRouteNames {
            get;
            private set;
        }

        /// <summary>
        ///     Route name controls for dac input section.
        /// </summary>
        public IEnumerable<RouteNamesAssignerControlViewModel> DacRouteNames {
            get;
            private set;
        }

        /// <summary>
        ///     Route name controls for rensavia input section.
        /// </summary>
        public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaInputRouteNames {
            get;
            private set;
        }

        /// <summary>
        ///     Route name controls for rensavia output section.
        /// </summary>
        public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaOutputRouteNames {
            get;
            private set;
        }

        public IEnumerable<RouteNamesAssignerControlViewModel> AllRouteNamesAssignerControlViewModels
        {
            get;
            private set;
        }

        /// <summary>
        /// The range value is ignored; it only yields 64 new controls, and ToArray fixes them so
        /// every enumeration returns the same instances rather than creating new ones.
        /// </summary>
        private static RouteNamesAssignerControlViewModel[] CreateRouteNameControls() => Enumerable.Range(1, 64)
                                                                                            .Select(
                                                                                                (number) =>
                                                                                                    new RouteNamesAssignerControlViewModel())
                                                                                            .ToArray();

        /// <summary>
        /// Each call to BuildRouteNameControls uses its own scope starting at 1, so for example the
        /// first ADC control and the first DAC control both get index 1 and are told apart only by
        /// the control name.
        /// </summary>
        public void ConnectNode(AssignerScope assignerScope)
        {
            BuildRouteNameControls(
                assignerScope,
                new[] { AdcRouteNames, RensaviaInputRouteNames }.Flatten(),
                "Input Route Names"
            );

            BuildRouteNameControls(
                assignerScope,
                new[] { DacRouteNames, RensaviaOutputRouteNames }.Flatten(),
                "Output Route Names"
            );
        }

        private static void BuildRouteNameControls(AssignerScope assignerScope, IEnumerable<AssignerControlViewModel> controls, string controlName)
        {
            // The index is raised after each build, so with 16 ADC and 8 rensavia controls the ADC
            // controls get 1 to 16 and the rensavia controls 17 to 24; an empty sequence builds
            // nothing.
            using (var scope = new AssignerScope(assignerScope) { Index = 1 })
            {
                foreach (var item in controls)
                {
                    item.BuildAssignerControl(scope, controlName);
                    scope.Index++;
                }
            }
        }
    }
}
