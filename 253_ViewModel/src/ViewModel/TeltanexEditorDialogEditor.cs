/*
 * Creates two pools of 64 route-name controls, one for inputs and one for outputs. It exposes ADC,
 * DAC and Rensavia subsets drawn from them, plus all controls combined. SortStream builds the
 * input subsets, then the output subsets, into an assigner scope, each side under its own child
 * scope with its own name and running index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace ViewModel
{
	sealed class TeltanexEditorDialogEditor
	{
		IEnumerable<RouteNamesAssignerControlViewModel> adcRouteNames;
		IEnumerable<RouteNamesAssignerControlViewModel> dacRouteNames;
			IEnumerable<RouteNamesAssignerControlViewModel> rensaviaInputRouteNames;
			IEnumerable<RouteNamesAssignerControlViewModel> rensaviaOutputRouteNames;
				IEnumerable<RouteNamesAssignerControlViewModel> allRouteNames;
		public TeltanexEditorDialogEditor()
		{
			var inputs = CreateRouteNames(),
				outputs = CreateRouteNames();
			AllRouteNamesAssignerControlViewModels = new[] { inputs, outputs }.Flatten();
			// Both Take calls read from one shared enumerator per side rather than from the array,
			// and that enumerator is disposed when the block ends.
			using(var inputEnumerator = inputs.AsEnumerable().GetEnumerator())
			{
				AdcRouteNames = inputEnumerator.Take(16);
				RensaviaInputRouteNames = inputEnumerator.Take(8);
			}
			using(var outputEnumerator = outputs.AsEnumerable().GetEnumerator())
			{
				DacRouteNames = outputEnumerator.Take(16);
				RensaviaOutputRouteNames = outputEnumerator.Take(8);
			}
		}

		public IEnumerable<RouteNamesAssignerControlViewModel> AdcRouteNames { get { return adcRouteNames; } private set { adcRouteNames = value; } }
		public IEnumerable<RouteNamesAssignerControlViewModel> DacRouteNames { get { return dacRouteNames; } private set { dacRouteNames = value; } }
		public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaInputRouteNames { get { return rensaviaInputRouteNames; } private set { rensaviaInputRouteNames = value; } }
		public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaOutputRouteNames { get { return rensaviaOutputRouteNames; } private set { rensaviaOutputRouteNames = value; } }
		public IEnumerable<RouteNamesAssignerControlViewModel> AllRouteNamesAssignerControlViewModels { get { return allRouteNames; } private set { allRouteNames = value;} }

		private static RouteNamesAssignerControlViewModel[] CreateRouteNames()
		{
			return Enumerable.Range(1, 64).Select(index => new RouteNamesAssignerControlViewModel()).ToArray();
		}

		public void SortStream(AssignerScope scope)
		{
			// Each call opens its own child scope, so output numbering restarts at 1 instead of
			// continuing from the inputs.
			BuildRouteNames(scope, new []{ AdcRouteNames, RensaviaInputRouteNames }.Flatten(), "Input Route Names");
			BuildRouteNames(scope, new []{ DacRouteNames, RensaviaOutputRouteNames }.Flatten(), "Output Route Names");
		}

		private static void BuildRouteNames(AssignerScope parentScope, IEnumerable<AssignerControlViewModel> controls, string name)
		{
			// The child scope starts at index 1 and is disposed after the last control, so
			// controls are built at indices 1, 2, 3 and so on in sequence order.
			using(var scope = new AssignerScope(parentScope) { Index = 1 })
			{
				// Every control must also be an AssignerControlBuilderViewModel, or the cast
				// throws InvalidCastException.
				foreach(var control in controls)
				{
					((AssignerControlBuilderViewModel)control).BuildAssignerControl(scope, name);
					scope.Index += 1;
				}
			}
		}
	}
}
