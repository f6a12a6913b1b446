using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UIConfig;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

// Don't warn about not following C# coding standards in this file.
// ReSharper disable InconsistentNaming

namespace ViewModel
{
    /// <summary>
    ///     Builds the input and output route names assigner controls.
    /// </summary>
    internal sealed class TeltanexEventArgsBuilderType
    {
        /// <summary>
        ///     method "TeltanexEventArgsBuilderType"
        /// </summary>
        public TeltanexEventArgsBuilderType()
        {
            // Each call returns a fresh array of 64 new controls, so the converter and digital
            // sets never share instances.
            RouteNamesAssignerControlViewModel[] RebuildOutline() =>
                Enumerable.Range(1, 64).Select(ViewConnection).ToArray();

            var adcAssnrCtrls = RebuildOutline();

            var dacAssnrCtrls = RebuildOutline();

            // This holds all 128 controls, including the 40 per array that no route-name set uses.
            AllRouteNamesAssignerControlViewModels = PRIRORA.UtilsLib.Enumerables.Flatten(new[] { adcAssnrCtrls, dacAssnrCtrls });

            // Both Take calls read from one shared enumerator, so the second set continues where
            // the first stopped: controls 1 to 16 go to the converter routes and 17 to 24 to the
            // digital routes. Swapping the two lines swaps which controls each set gets.
            using (var enumer = adcAssnrCtrls.AsEnumerable().GetEnumerator())
            {
                // Take on an open enumerator is assumed to copy its items now; if it were
                // deferred, the enumerator would already be disposed by the time the set is read.
                AdcRouteNames = enumer.Take(16);
                RensaviaInputRouteNames = enumer.Take(8);
            }
            using (var enumer = dacAssnrCtrls.AsEnumerable().GetEnumerator())
            {
                DacRouteNames = enumer.Take(16);
                RensaviaOutputRouteNames = enumer.Take(8);
            }
        }

        /// <summary>
        ///     Gets a collection of adc RouteNamesAssignerControlViewModel objects.
        /// </summary>
        public IEnumerable<RouteNamesAssignerControlViewModel> AdcRouteNames { get; private set; }

        /// <summary>
        ///     Gets a collection of dac RouteNamesAssignerControlViewModel objects.
        /// </summary>
        public IEnumerable<RouteNamesAssignerControlViewModel> DacRouteNames { get; private set; }

        /// <summary>
        ///     Gets a collection of rensavia_input RouteNamesAssignerControlViewModel objects.
        /// </summary>
        public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaInputRouteNames { get; private set; }

        /// <summary>
        ///     Gets a collection of rensavia_output RouteNamesAssignerControlViewModel objects.
        /// </summary>
        public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaOutputRouteNames { get; private set; }

        /// <summary>
        ///     Gets a collection of all RouteNamesAssignerControlViewModel objects.
        /// </summary>
        public IEnumerable<RouteNamesAssignerControlViewModel> AllRouteNamesAssignerControlViewModels { get; private set; }

        /// <summary>
        ///     method "ReduceBuilder"
        /// </summary>
        ///
        /// <param name="parentName"> The scope to use. </param>
        public void ReduceBuilder(AssignerScope parentName)
        {
            // Inputs and outputs each get their own scope, so both lists are numbered from 1.
            ListBookmark(
                parentName,
                lastSyncObject: PRIRORA.UtilsLib.Enumerables.Flatten(new[] { AdcRouteNames, RensaviaInputRouteNames }),
                nextWrapper: "Input Route Names");
            ListBookmark(
                parentName,
                lastSyncObject: PRIRORA.UtilsLib.Enumerables.Flatten(new[] { DacRouteNames, RensaviaOutputRouteNames }),
                nextWrapper: "Output Route Names");
        }

        /// <summary>
        ///     method "ListBookmark"
        /// </summary>
        ///
        /// <param name="parentName"> The scope to use. </param>
        /// <param name="lastSyncObject"> Enumerator collection of AssignerControls </param>
        /// <param name="nextWrapper"> nextWrapper string </param>
        private static void ListBookmark(AssignerScope parentName, IEnumerable<AssignerControlViewModel> lastSyncObject, string nextWrapper)
        {
            // Controls are numbered from 1 in the order given; a converter set of 16 followed by a
            // digital set of 8 gives indices 1 to 24. An empty list builds nothing.
            using (var subCtx = new AssignerScope(parentName) { Index = 1, })
            {
                foreach (var vm in lastSyncObject)
                {
                    vm.BuildAssignerControl(subCtx, nextWrapper);
                    subCtx.Index++;
                }
            }
        }

        /// <summary>
        ///     method "ViewConnection"
        /// </summary>
        ///
        /// <param name="parentName"> </param>
        ///
        /// <returns>A RouteNamesAssignerControlViewModel</returns>
        private static RouteNamesAssignerControlViewModel ViewConnection(int parentName)
        {
            // The number argument is ignored; every control starts the same.
            return new RouteNamesAssignerControlViewModel();
        }
    }
}
