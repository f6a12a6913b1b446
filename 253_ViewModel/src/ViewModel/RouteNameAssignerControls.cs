/*
 * Creates two sets of 64 route name controls, one for inputs and one for outputs. The first 24 of
 * each set are split into two named groups by reading both groups from one enumerator.
 * AllRouteNamesAssignerControlViewModels holds all 128 controls, while BuildAssignerControls
 * registers only the grouped ones with an assigner scope. Each side is built in its own child
 * scope, where controls get consecutive indexes starting at 1, ADC or DAC first and RENSAVIA
 * after.
 */
using PRIRORA.UIFramework.Assigner;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using PRIRORA.UtilsLib;

namespace ViewModel
{
	 internal sealed class RouteNameAssignerControls
	 {
		  private IEnumerable<RouteNamesAssignerControlViewModel> adcRouteNames;

		  private IEnumerable<RouteNamesAssignerControlViewModel> dacRouteNames;

		  private IEnumerable<RouteNamesAssignerControlViewModel> rensaviaInputRouteNames;

		  private IEnumerable<RouteNamesAssignerControlViewModel> rensaviaOutputRouteNames;

		  private IEnumerable<RouteNamesAssignerControlViewModel> allRouteNames;

		  public IEnumerable<RouteNamesAssignerControlViewModel> AdcRouteNames
		  {
				get { return adcRouteNames; }
				private set { adcRouteNames = value; }
		  }

		  public IEnumerable<RouteNamesAssignerControlViewModel> DacRouteNames
		  {
				get { return dacRouteNames; }
				private set { dacRouteNames = value; }
		  }

		  public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaInputRouteNames
		  {
				get { return rensaviaInputRouteNames; }
				private set { rensaviaInputRouteNames = value; }
		  }

		  public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaOutputRouteNames
		  {
				get { return rensaviaOutputRouteNames; }
				private set { rensaviaOutputRouteNames = value; }
		  }

		  public IEnumerable<RouteNamesAssignerControlViewModel> AllRouteNamesAssignerControlViewModels
		  {
				get { return allRouteNames; }
				private set { allRouteNames = value; }
		  }

		  public RouteNameAssignerControls()
		  {
				RouteNamesAssignerControlViewModel[] inputs = CreateOrderedRouteNameViewModels();
				RouteNamesAssignerControlViewModel[] outputs = CreateOrderedRouteNameViewModels();

				// Inputs come first and outputs after, so the first 64 entries are inputs. The
				// named groups below are read from these same arrays.
				AllRouteNamesAssignerControlViewModels = inputs.Concat(outputs).ToArray();

				// One enumerator is shared, so the second take continues where the first stopped.
				// Inputs 1 to 16 become ADC and 17 to 24 become RENSAVIA, and the rest of the 64 are
				// not in any named group.
				var inputEnumerator = inputs.AsEnumerable().GetEnumerator();
				// using disposes the enumerator once both groups have been taken from it.
				using (inputEnumerator)
				{
					 AdcRouteNames = DialogInfoStubLoader.ConnectWindow(inputEnumerator, 16);
					 RensaviaInputRouteNames = DialogInfoStubLoader.ConnectWindow(inputEnumerator, 8);
				}

				var outputEnumerator = outputs.AsEnumerable().GetEnumerator();
				using (outputEnumerator)
				{
					 DacRouteNames = DialogInfoStubLoader.ConnectWindow(outputEnumerator, 16);
					 RensaviaOutputRouteNames = DialogInfoStubLoader.ConnectWindow(outputEnumerator, 8);
				}
		  }

		  [SuppressMessage("Microsoft.Maintainability", "CA1506")]
		  private static RouteNamesAssignerControlViewModel[] CreateOrderedRouteNameViewModels()
		  {
				// Numbers 1 to 64 give one view model each. ToArray runs the Select once, since
				// enumerating the query again would create new view models.
				IEnumerable<int> numbers = Enumerable.Range(1, 64);

				return numbers.Select( CreateRouteNameViewModel ).ToArray();
		  }

		  [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
		  [SuppressMessage("Microsoft.Maintainability", "CA1502")]
		  [SuppressMessage("Microsoft.Design", "CA1062")]
		  public void BuildAssignerControls(AssignerScope scope)
		  {
				// ADC comes before RENSAVIA in the concatenation, which fixes the scope indexes:
				// ADC controls get 1 to 16 and RENSAVIA 17 to 24. Controls outside the two groups
				// are not registered here.
				RouteNamesAssignerControlViewModel[] inputs =
					 AdcRouteNames.Concat(RensaviaInputRouteNames).ToArray();
				BuildRouteNameControls(scope, inputs, "Input Route Names");

				RouteNamesAssignerControlViewModel[] outputs =
					 DacRouteNames.Concat(RensaviaOutputRouteNames).ToArray();
				BuildRouteNameControls(scope, outputs, "Output Route Names");
		  }

		  [SuppressMessage("ReSharper", "UnusedVariable")]
		  [SuppressMessage("ReSharper", "AssignNullToNotNullAttribute")]
		  [SuppressMessage("Microsoft.Design", "CA1031")]
		  [SuppressMessage("Microsoft.Maintainability", "CA1502")]
		  [SuppressMessage("Microsoft.Design", "CA1062")]
		  private static void BuildRouteNameControls(AssignerScope parentScope,
				IEnumerable<AssignerControlViewModel> controls,
				string name)
		  {
				// Each call gets its own child scope under parentScope, so the input and output
				// sets are numbered independently from 1.
				var scope = new AssignerScope(parentScope)
							{
								 Index = 1
							};

				try
				{
					 foreach (AssignerControlViewModel control in controls)
					 {
						  control.BuildAssignerControl(scope, name);
						  // Index is raised after each build, so the first control is built at 1
						  // and the nth at n.
						  scope.Index += 1;
					 }
				}
				finally
				{
					 // The child scope is disposed in finally, also when a control's build throws
					 // partway through the set.
					 if (scope != null)
					 {
						  scope.Dispose();
					 }
				}
		  }

		  [SuppressMessage("ReSharper", "UnusedParameter.Local")]
		  [SuppressMessage("Microsoft.Reliability", "CA2000")]
		  [SuppressMessage("Microsoft.Design", "CA1062")]
		  [SuppressMessage("Microsoft.ReSharper", "URF_PARAMETER_IS_ASSIGNED_BUT_NO_OTHER_USAGE_IS_FOUND")]
		  private static RouteNamesAssignerControlViewModel CreateRouteNameViewModel(int number)
		  {
				var viewModel = new RouteNamesAssignerControlViewModel();
				return viewModel;
		  }
	 }
}
