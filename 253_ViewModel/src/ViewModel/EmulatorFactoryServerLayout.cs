/*
 * Builds the route name view models for an emulator layout and registers them with an assigner
 * scope. The constructor creates two fixed sets of 64 view models, one for ADC and one for DAC. It
 * passes both to Utils.DeploymentTableServerLayout.EnablePane for
 * AllRouteNamesAssignerControlViewModels, and splits each set through a single shared enumerator
 * into a 16-item converter group and an 8-item RENSAVIA group. QuoteReference later joins each
 * converter group with its RENSAVIA group and builds them under a child scope as input and output
 * route names.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UIFramework.Assigner;

namespace ViewModel
{
    internal sealed class EmulatorFactoryServerLayout
	{
		/// <summary>
		/// These backing fields are assigned only in the constructor, through the private setters.
		/// </summary>
		private IEnumerable<RouteNamesAssignerControlViewModel> adcRouteNameViewModels;
		private IEnumerable<RouteNamesAssignerControlViewModel> dacRouteNameViewModels;
		private IEnumerable<RouteNamesAssignerControlViewModel> rensaviaInputRouteNameViewModels;
		private IEnumerable<RouteNamesAssignerControlViewModel> rensaviaOutputRouteNameViewModels;
		private IEnumerable<RouteNamesAssignerControlViewModel> allRouteNameViewModels;

        public EmulatorFactoryServerLayout()
        {
            var adcRouteNames = CreateRouteNamesViewModels();
            var dacRouteNames = CreateRouteNamesViewModels();

            // The combined list holds all 128 items, including the ones that become the RENSAVIA groups
            // below.
            AllRouteNamesAssignerControlViewModels = Utils.DeploymentTableServerLayout.EnablePane(new IEnumerable<RouteNamesAssignerControlViewModel>[] { adcRouteNames, dacRouteNames });

            // One enumerator is shared so the RENSAVIA group continues where the converter group
            // stopped: items 1–16 become converter routes and 17–24 RENSAVIA routes; items 25–64 appear
            // only in the combined list.
            using (var adcRouteNamesEnumerator = adcRouteNames.AsEnumerable().GetEnumerator())
            {
                // Both calls must stay in this order on the same enumerator, because swapping them
                // would change which items land in which group.
                AdcRouteNames = Utils.PartitionTableServerLayout.EnablePane(adcRouteNamesEnumerator, 16);
                RensaviaInputRouteNames = Utils.PartitionTableServerLayout.EnablePane(adcRouteNamesEnumerator, 8);
            }

            // The DAC set is split in the same way to form the output groups.
            using (var dacRouteNamesEnumerator = dacRouteNames.AsEnumerable().GetEnumerator())
            {
                DacRouteNames = Utils.PartitionTableServerLayout.EnablePane(dacRouteNamesEnumerator, 16);
                RensaviaOutputRouteNames = Utils.PartitionTableServerLayout.EnablePane(dacRouteNamesEnumerator, 8);
            }
        }

        public IEnumerable<RouteNamesAssignerControlViewModel> AdcRouteNames
		{ 
			get { return adcRouteNameViewModels;}
			private set{ adcRouteNameViewModels = value;}
		}

		public IEnumerable<RouteNamesAssignerControlViewModel> DacRouteNames
		{ 
			get { return dacRouteNameViewModels;}
			private set{ dacRouteNameViewModels = value;}
		}

		public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaInputRouteNames
		{ 
			get { return rensaviaInputRouteNameViewModels;}
			private set{ rensaviaInputRouteNameViewModels = value;}
		}

		public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaOutputRouteNames
		{ 
			get { return rensaviaOutputRouteNameViewModels;}
			private set{ rensaviaOutputRouteNameViewModels = value;}
		}

        public IEnumerable<RouteNamesAssignerControlViewModel> AllRouteNamesAssignerControlViewModels
        {
            get { return allRouteNameViewModels; }
            private set { allRouteNameViewModels = value; }
        }

        /// <summary>
        /// ToArray fixes the instances, so every enumeration of a set and of the groups taken from
        /// it yields the same objects. A lazy query would create fresh view models on each pass,
        /// and the groups would no longer match the combined list.
        /// </summary>
        private static RouteNamesAssignerControlViewModel[] CreateRouteNamesViewModels()
        {
            return Enumerable.Range(1, 64).Select(index => new RouteNamesAssignerControlViewModel()).ToArray();
        }

        /// <summary>
        /// Builds the input group before the output group, each under its own child scope.
        /// </summary>
        public void QuoteReference(AssignerScope scope)
		{
			// Each group numbers its entries from 1, so RENSAVIA inputs follow converter inputs as
			// 17–24.
			BuildRouteNames(scope, Utils.DeploymentTableServerLayout.EnablePane(new IEnumerable<RouteNamesAssignerControlViewModel>[] { AdcRouteNames, RensaviaInputRouteNames }), "Input Route Names");
			BuildRouteNames(scope, Utils.DeploymentTableServerLayout.EnablePane(new IEnumerable<RouteNamesAssignerControlViewModel>[] { DacRouteNames, RensaviaOutputRouteNames }), "Output Route Names");
		}

		/// <summary>
		/// Creates a child scope of parentScope and numbers the entries from 1 by raising Index
		/// after each build, so the nth entry is built with Index n. The using block disposes the
		/// scope once all entries are built.
		/// </summary>
		private static void BuildRouteNames(AssignerScope parentScope, IEnumerable<AssignerControlViewModel> viewModels, string groupName)
		{
			using (var routeScope = new AssignerScope(parentScope))
			{
			    routeScope.Index = 1;
                foreach (AssignerControlViewModel registryEntry in viewModels)
                {
                    registryEntry.BuildAssignerControl(routeScope, groupName);
                    routeScope.Index++;
                }
			}
		}
    }
}
