/*
 * Holds an all-pass graph view-model and a delay graph view-model as children, and loads each into
 * its own extension of a given assigner scope.
 */
using PRIRORA.Effects.ViewModels.Other;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.FrontPanel.Data
{
	public class AllPassDelayControlViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		public AllPassDelayControlViewModel()
		{
			AddChildren(
				AllPassGraphVm = new AllPassGraphControlViewModel(),
				DelayGraphVm = new DelayControlGraphViewModel()
			);
		}

		public AllPassGraphControlViewModel AllPassGraphVm { get; private set; }
		public DelayControlGraphViewModel DelayGraphVm { get; private set; }

		public void LoadInScope( AssignerScope assignerScope )
		{
			// Each child loads under its own prefix, "AllPass." or "Delay.", so the two graphs'
			// controls are resolved in separate scopes.
			assignerScope.ExtendAndLoad(new Dictionary<string,ILoadsInAssignerScope>
			{
				{ "AllPass.", AllPassGraphVm },
				{ "Delay.", DelayGraphVm }
			});
		}
	}
}
