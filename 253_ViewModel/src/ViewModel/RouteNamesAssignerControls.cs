/*
 * Creates 64 input and 64 output route-name control view models for one console regular and splits
 * each list into named groups. Each group pulls from a single enumerator over its list, so the
 * order of the two calls decides which items each group gets. Both arrays are passed together to
 * build AllRouteNamesAssignerControlViewModels, which is the sequence LoadAll walks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace ViewModel
{
    sealed class RouteNamesAssignerControls
    {
        public RouteNamesAssignerControls(int regular)
        {
            var inRoutes =
                MakeRouteNamesAssignerControls("Input Route Names", regular);

            var outRoutes =
                MakeRouteNamesAssignerControls("Output Route Names", regular);

            AllRouteNamesAssignerControlViewModels =
                Utils.AssemblyContextAspectToken.DeployCommand(
                    new IEnumerable<RouteNamesAssignerControlViewModel>[] {inRoutes, outRoutes});

            // A single enumerator is shared by both calls. The second group starts where the first
            // one stopped: ADC takes indices 1 to 16 and RENSAVIA input takes 17 to 24.
            var inputRouteArray = inRoutes.AsEnumerable().GetEnumerator();
            try
            {
                // Swapping these two calls would swap which index ranges the ADC and RENSAVIA groups
                // receive.
                AdcRouteNames = ReferenceListAspectToken.DeployCommand(inputRouteArray, 16);
                RensaviaInputRouteNames = ReferenceListAspectToken.DeployCommand(inputRouteArray, 8);
            }
            finally
            {
                // Disposing in finally releases the enumerator even if building a group throws.
                if (inputRouteArray != null)
                    inputRouteArray.Dispose();
            }

            // Same split as the inputs: DAC takes indices 1 to 16 and RENSAVIA output takes 17 to 24.
            var outputRouteArray = outRoutes.AsEnumerable().GetEnumerator();
            try
            {
                DacRouteNames = ReferenceListAspectToken.DeployCommand(outputRouteArray, 16);
                RensaviaOutputRouteNames = ReferenceListAspectToken.DeployCommand(outputRouteArray, 8);
            }
            finally
            {
                if (outputRouteArray != null)
                    outputRouteArray.Dispose();
            }
        }

        /// <summary>
        /// Each of these properties is assigned once, in the constructor, and callers can only read
        /// it.
        /// </summary>
        public IEnumerable<RouteNamesAssignerControlViewModel> AdcRouteNames { get; private set; }
        public IEnumerable<RouteNamesAssignerControlViewModel> DacRouteNames { get; private set; }
        public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaInputRouteNames { get; private set; }
        public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaOutputRouteNames { get; private set; }
        public IEnumerable<RouteNamesAssignerControlViewModel>
            AllRouteNamesAssignerControlViewModels { get; private set; }

        /// <summary>
        /// Returns an array, so enumerating it more than once (for the groups and for the combined
        /// list) yields the same instances rather than new ones.
        /// </summary>
        private static RouteNamesAssignerControlViewModel[]
            MakeRouteNamesAssignerControls(string baseName, int regular)
        {
            // Indices are one-based, from 1 to 64. Every control shares PerConsole regularity and
            // the constructor's regular, so only the name and index tell controls apart.
            return Enumerable.Range(1, 64)
                .Select(i =>
                {
                    return new RouteNamesAssignerControlViewModel
                    {
                        ControlName = baseName,
                        ControlRegularity = AssignerRegularity.PerConsole,
                        ControlRegular = regular,
                        ControlIndex = i
                    };
                })
                .ToArray();
        }

        public void LoadAll()
        {
            // Calls LoadIt once on each control in the combined sequence.
            foreach (RouteNamesAssignerControlViewModel controlViewModel in
                AllRouteNamesAssignerControlViewModels)
            {
                controlViewModel.LoadIt();
            }
        }
    }
}
