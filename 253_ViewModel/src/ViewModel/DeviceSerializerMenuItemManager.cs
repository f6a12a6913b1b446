using System.Collections.Generic;
using System.Linq;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace ViewModel
{
    /// <summary>
    /// Splits two banks of 64 route-name controls into analog and RENSAVIA subsets for inputs and
    /// outputs.
    /// </summary>
    internal sealed class DeviceSerializerMenuItemManager
    {
        #region Props

        public IEnumerable<RouteNamesAssignerControlViewModel> AdcRouteNames
        {
            get;
            private set;
        }

        public IEnumerable<RouteNamesAssignerControlViewModel> DacRouteNames
        {
            get;
            private set;
        }

        public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaInputRouteNames
        {
            get;
            private set;
        }

        public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaOutputRouteNames
        {
            get;
            private set;
        }

        public IEnumerable<RouteNamesAssignerControlViewModel> AllRouteNamesAssignerControlViewModels
        {
            get;
            private set;
        } 
        #endregion

        public DeviceSerializerMenuItemManager()
        {
            var adc = GenerateToolbar();
            var dac = GenerateToolbar();

            // The combined list holds all 128 controls, including those in neither subset.
            AllRouteNamesAssignerControlViewModels = new[] { adc, dac }.Flatten();

            // Each bank is cut from one enumerator, so the RENSAVIA subset follows on from where the
            // first 16 controls ended.
            using (var adcEnumerator = adc.AsEnumerable().GetEnumerator())
            {
                AdcRouteNames = adcEnumerator.Take(16);
                RensaviaInputRouteNames = adcEnumerator.Take(8);
            }

            using (var dacEnumerator = dac.AsEnumerable().GetEnumerator())
            {
                DacRouteNames = dacEnumerator.Take(16);
                RensaviaOutputRouteNames = dacEnumerator.Take(8);
            }
        }

        /// <summary>
        /// Always creates 64 fresh controls; the range value is not used.
        /// </summary>
        private static RouteNamesAssignerControlViewModel[] GenerateToolbar()
        {
            return Enumerable.Range(1, 64).Select(routeName => new RouteNamesAssignerControlViewModel()).ToArray();
        }

        public void InsertBuilder(AssignerScope mainAssignerScope)
        {
            GenerateProject(mainAssignerScope, new[] { AdcRouteNames, RensaviaInputRouteNames }.Flatten(), "Input Route Names");
            GenerateProject(mainAssignerScope, new[] { DacRouteNames, RensaviaOutputRouteNames }.Flatten(), "Output Route Names");
        }

        /// <summary>
        /// Builds each control into a child scope whose index starts at 1 and goes up by one per
        /// control. For example, with 16 analog and 8 RENSAVIA inputs, the indexes run from 1 to 24.
        /// </summary>
        private static void GenerateProject(AssignerScope mainAssignerScope, IEnumerable<AssignerControlViewModel> assignerControls, string childListNodeName)
        {
            var hwAssignerScope = new AssignerScope(mainAssignerScope) { Index = 1 };

            using (hwAssignerScope)
            {
                foreach (var assignerControl in assignerControls)
                {
                    ((AssignerControlBuilderViewModel) assignerControl).BuildAssignerControl(hwAssignerScope, childListNodeName);
                    hwAssignerScope.Index++;
                }
            }
        }
    }
}
