/*
 * Builds the mix select panel's view model tree: a configuration child and five LED switch
 * assigner controls, each registered with AddChildren, plus a bus navigation made from two bus
 * page sets. Load runs the base load first, then opens two assigner scopes in turn. The first
 * scope is navigation contextual with Regular 1 and loads Navigation under the "Navigation." key.
 * The second uses SelectColumns at Regular 0, Index 0, with the "MixSelectControls." prefix, and
 * builds each select control under its own name.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.FrontPanel.Controls.MixSelect
{
	public class MixSelectViewModel : ContainerViewModel
	{

		public MixSelectViewModel()
		{
			AddChildren(MixSelectConfigurationViewModel = new MixSelectConfigurationViewModel());
			AddChildren(SelectAuxes = new LedSwitchAssignerControlViewModel());
			AddChildren(SelectStems = new LedSwitchAssignerControlViewModel());
			AddChildren(SelectMasters = new LedSwitchAssignerControlViewModel());
			AddChildren(SelectChannels = new LedSwitchAssignerControlViewModel());
			AddChildren(SelectVcas = new LedSwitchAssignerControlViewModel());
			var nbpvm1 = new BusPageSetViewModel(60, 4, false);
			var nbpvm2 = new BusPageSetViewModel(60, 2, true);
			// Navigation is not passed to AddChildren; it is loaded only through its own scope in
			// Load.
			Navigation = new BusNavigationViewModel(new[] { nbpvm1, nbpvm2 }, 10000);
		}

		public MixSelectConfigurationViewModel MixSelectConfigurationViewModel { get; private set; }
		public BusNavigationViewModel Navigation { get; private set; }
		public LedSwitchAssignerControlViewModel SelectAuxes { get; private set; }
		public LedSwitchAssignerControlViewModel SelectStems { get; private set; }
		public LedSwitchAssignerControlViewModel SelectMasters { get; private set; }
		public LedSwitchAssignerControlViewModel SelectChannels { get; private set; }
		public LedSwitchAssignerControlViewModel SelectVcas { get; private set; }
		
		public override void Load()
		{
			base.Load();
			// The using block disposes each scope once its loading finishes, before the next scope
			// opens.
			using (var navigationScope = new AssignerScope { Regularity = AssignerRegularity.NavigationContextual, Regular = 1 })
			{
				navigationScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
				{
					{"Navigation.", Navigation}
				});
			}
			using (var controlsScope = new AssignerScope { Regularity = AssignerRegularity.SelectColumns, Regular = 0, Index = 0, NamePrefix = "MixSelectControls." })
			{
				// Each control is paired with one name; a repeated control key would make the
				// dictionary initializer throw.
				controlsScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
				{
					{SelectAuxes, "SelectAux"},
					{SelectStems, "SelectStem"},
					{SelectMasters, "SelectMaster"},
					{SelectChannels, "SelectChannel"}, 
					{SelectVcas, "SelectVca"}
				});
			}
		}
	}
}
