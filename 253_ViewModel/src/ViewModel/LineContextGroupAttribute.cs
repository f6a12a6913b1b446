/*
 * Creates 64 input and 64 output route-name view models and splits each set into named groups: ADC
 * and DAC groups of 16, and RENSAVIA groups of 8. It then builds their assigner controls as two
 * titled sections. The constructor fills every group, so RemoveDrive depends on it having run, and
 * it lists inputs before outputs.
 */
namespace ViewModel
{
	using PRIRORA.UIFramework.Assigner;
	using PRIRORA.UtilsLib;
	using System.Collections.Generic;
	using System.Linq;

	internal sealed class LineContextGroupAttribute
	{
		public LineContextGroupAttribute()
		{
			// Each call makes a new array, so inputs and outputs never share view model objects.
			RouteNamesAssignerControlViewModel[] inputs = CreateRouteNames();
			RouteNamesAssignerControlViewModel[] outputs = CreateRouteNames();

			// The combined list is built from the whole arrays, not from the named groups below
			// it.
			AllRouteNamesAssignerControlViewModels = Enumerables.Flatten(inputs, outputs);

			using (var inputsEnumerator = inputs.AsEnumerable().GetEnumerator())
			{
				// Both Take calls read from the same enumerator, so the order of these two lines
				// decides which elements each group gets.
				AdcRouteNames = inputsEnumerator.Take(16);
				RensaviaInputRouteNames = inputsEnumerator.Take(8);
			}

			using (var outputsEnumerator = outputs.AsEnumerable().GetEnumerator())
			{
				DacRouteNames = outputsEnumerator.Take(16);
				RensaviaOutputRouteNames = outputsEnumerator.Take(8);
			}
		}

		public IEnumerable<RouteNamesAssignerControlViewModel> AdcRouteNames { get; private set; }

		public IEnumerable<RouteNamesAssignerControlViewModel> DacRouteNames { get; private set; }

		public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaInputRouteNames { get; private set; }

		public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaOutputRouteNames { get; private set; }

		public IEnumerable<RouteNamesAssignerControlViewModel> AllRouteNamesAssignerControlViewModels { get; private set; }

		private static RouteNamesAssignerControlViewModel[] CreateRouteNames()
		{
			// The range only sets the count of 64, because the index is not used by the lambda.
			return Enumerable.Range(1, 64)
			                 .Select(index => new RouteNamesAssignerControlViewModel())
			                 .ToArray();
		}

		public void RemoveDrive(AssignerScope parentScope)
		{
			// The groups are joined so each section is numbered as one run.
			BuildAssignerControls(parentScope,
			           Enumerables.Flatten(AdcRouteNames, RensaviaInputRouteNames),
			           "Input Route Names");

			BuildAssignerControls(parentScope,
			           Enumerables.Flatten(DacRouteNames, RensaviaOutputRouteNames),
			           "Output Route Names");
		}

		private static void BuildAssignerControls(AssignerScope parentScope,
		                       IEnumerable<AssignerControlViewModel> controls,
		                       string title)
		{
			// The index starts at 1 and goes up once per control, so the ADC names come before the
			// RENSAVIA names in one numbered run.
			using (var scope = new AssignerScope(parentScope) { Index = 1 })
			{
				foreach (var item in controls)
				{
					((AssignerControlBuilderViewModel)item).BuildAssignerControl(scope, title);
					++scope.Index;
				}
			}
		}
	}
}
