/*
 * Creates two sets of 64 route-name assigner controls, one for inputs and one for outputs. Each
 * set is split into a 16-entry ADC or DAC group followed by an 8-entry RENSAVIA group.
 * QuoteOptions then builds the assigner controls for each side under one name with a running
 * index. AllRouteNamesAssignerControlViewModels is built from both complete 64-entry arrays, not
 * only the grouped entries.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace ViewModel
{
	internal sealed class LineEventArgsActivityService
	{
		private IEnumerable<RouteNamesAssignerControlViewModel> _adcRouteNames;
		public IEnumerable<RouteNamesAssignerControlViewModel> AdcRouteNames{get{return _adcRouteNames;}private set{_adcRouteNames=value;}}

		private IEnumerable<RouteNamesAssignerControlViewModel> _dacRouteNames;
		public IEnumerable<RouteNamesAssignerControlViewModel> DacRouteNames{get{return _dacRouteNames;}private set{_dacRouteNames=value;}}

		private IEnumerable<RouteNamesAssignerControlViewModel> _rensaviaInputRouteNames;
		public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaInputRouteNames{get{return _rensaviaInputRouteNames;}private set{_rensaviaInputRouteNames=value;}}

		private IEnumerable<RouteNamesAssignerControlViewModel> _rensaviaOutputRouteNames;
		public IEnumerable<RouteNamesAssignerControlViewModel> RensaviaOutputRouteNames{get{return _rensaviaOutputRouteNames;}private set{_rensaviaOutputRouteNames=value;}}

		private IEnumerable<RouteNamesAssignerControlViewModel> _allRouteNamesAssignerControlViewModels;
		public IEnumerable<RouteNamesAssignerControlViewModel> AllRouteNamesAssignerControlViewModels{get{return _allRouteNamesAssignerControlViewModels;}private set{_allRouteNamesAssignerControlViewModels=value;}}

		public LineEventArgsActivityService()
		{
			var adcRouteNames=CreateRouteNames();
			var dacRouteNames=CreateRouteNames();
			AllRouteNamesAssignerControlViewModels=Enumerables.Flatten(new[]{adcRouteNames,dacRouteNames});
			// Both Take calls read from one enumerator over the same array. Their order therefore
			// decides which controls go into AdcRouteNames and which go into
			// RensaviaInputRouteNames.
			using(var v=adcRouteNames.AsEnumerable().GetEnumerator())
			{
				AdcRouteNames=v.Take(16);
				RensaviaInputRouteNames=v.Take(8);
			}
			using(var v=dacRouteNames.AsEnumerable().GetEnumerator())
			{
				DacRouteNames=v.Take(16);
				RensaviaOutputRouteNames=v.Take(8);
			}
		}
		private static RouteNamesAssignerControlViewModel[] CreateRouteNames()
		{
			// The range value is ignored and only sets how many new instances are made: 64.
			return Enumerable.Range(1,64).Select((index)=>new RouteNamesAssignerControlViewModel()).ToArray();
		}
		public void QuoteOptions(AssignerScope scope)
		{
			// ADC names come before RENSAVIA input names, so they share one continuous index sequence.
			BuildRouteNames(scope,Enumerables.Flatten(new[]{AdcRouteNames,RensaviaInputRouteNames}),"Input Route Names");
			BuildRouteNames(scope,Enumerables.Flatten(new[]{DacRouteNames,RensaviaOutputRouteNames}),"Output Route Names");
		}
		/// <summary>
		/// The index starts at 1 and goes up once per control. For example, 16 ADC names then 8 RENSAVIA
		/// names give indexes 1 to 24.
		/// </summary>
		private static void BuildRouteNames(AssignerScope scope,IEnumerable<AssignerControlViewModel> controls,string name)
		{
			// A new scope built from the caller's scope holds the running index and is disposed
			// after the loop. Each control is built with the current index, and then the index
			// advances.
			using(var v=new AssignerScope(scope){Index=1}){
				foreach(var v2 in controls)
				{
					v2.BuildAssignerControl(v,name);
					v.Index++;
				}
			}
		}
	}
}
