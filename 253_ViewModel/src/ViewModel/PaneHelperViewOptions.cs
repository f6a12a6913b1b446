/*
 * Creates two separate sets of 64 route-name view models, one for inputs and one for outputs, and
 * splits the start of each set into a 16-entry analogue set and an 8-entry RENSAVIA set.
 * BuildAssignerControls then lays out each side as one numbered group under its own heading, in a
 * new scope made from the caller's scope.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Madi;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace ViewModel
{
    internal sealed class PaneHelperViewOptions
    {
        public PaneHelperViewOptions()
        {
            var adcRouteNames = CreateRouteNames();
            var dacRouteNames = CreateRouteNames();

            // This combines both full arrays, so it also holds the entries beyond the first 24 of
            // each side, which none of the four split sets include.
            AllRouteNamesAssignerControlViewModels = Enumerables.Flatten( adcRouteNames, dacRouteNames );

            using ( var adc = adcRouteNames.AsEnumerable().GetEnumerator() )
            {
                // Take is called on a shared enumerator, so the order matters: the first 16
                // entries become ADC names and the next 8 become RENSAVIA inputs. Swapping the two
                // lines swaps which entries each set gets.
                AdcRouteNames = adc.Take( 16 );
                RensaviaInputRouteNames = adc.Take( 8 );
            }

            // The DAC array is split the same way with its own enumerator, so output entries never
            // overlap input ones.
            using ( var dac = dacRouteNames.AsEnumerable().GetEnumerator() )
            {
                DacRouteNames = dac.Take( 16 );
                RensaviaOutputRouteNames = dac.Take( 8 );
            }
        }

        public IEnumerable<RouteNamesAssignerControlViewModel> AdcRouteNames { get; private set; }
        public IEnumerable<RouteNamesAssignerControlViewModel> DacRouteNames { get; private set; }
        public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaInputRouteNames { get; private set; }
        public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaOutputRouteNames { get; private set; }


        public IEnumerable<RouteNamesAssignerControlViewModel> AllRouteNamesAssignerControlViewModels { get; private set; }

        /// <summary>
        /// Each call makes 64 new instances, so the ADC and DAC arrays hold separate objects. The
        /// range value is ignored and only sets the count.
        /// </summary>
        private static RouteNamesAssignerControlViewModel[] CreateRouteNames()
        {
            return Enumerable.Range( 1, 64 ).Select( index => new RouteNamesAssignerControlViewModel() ).ToArray();
        }

        public void BuildAssignerControls( AssignerScope parentScope )
        {
            // The input heading is built before the output heading, and each heading gets its own
            // scope and numbering.
            BuildGroup( parentScope, Enumerables.Flatten( AdcRouteNames, RensaviaInputRouteNames ), "Input Route Names" );
            BuildGroup( parentScope, Enumerables.Flatten( DacRouteNames, RensaviaOutputRouteNames ), "Output Route Names" );
        }

        private static void BuildGroup( AssignerScope parentScope, IEnumerable<AssignerControlViewModel> assignerControls,
                                        string        label )
        {
            // Numbering restarts at 1 for each heading, so RENSAVIA entries continue on from the last
            // analogue number.
            using ( var scope = new AssignerScope( parentScope ) { Index = 1 } )
            {
                // The foreach casts each element to AssignerControlBuilderViewModel, so every
                // element must be of that type or the loop throws InvalidCastException.
                foreach ( AssignerControlBuilderViewModel assignerControlViewModel in assignerControls )
                {
                    assignerControlViewModel.BuildAssignerControl( scope, label );
                    ++scope.Index;
                }
            }
        }
    }
}
