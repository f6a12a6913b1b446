/*
 * Holds the upmixer's five selectable real controls, Bias, Divergence, CentreLevel, SurroundLevel
 * and LfeLevel, plus an LED switch that starts switched on. The constructor creates all six and
 * registers them as children. LoadInScope first loads any scoped children with the caller's scope
 * and then binds the five real controls by name directly in that scope. The switch is not among
 * the controls bound by name.
 */
namespace PRIRORA.Effects.ViewModels.Tools
{
	using System.Collections.Generic;
	using NetworkTypes;
	using PRIRORA.UIFramework.Assigner;

	/// <summary>
	/// Upmixer tool view model.
	/// </summary>
	public class UpMixerViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		private SelectableRealAssignerControlData _bias;
		private SelectableRealAssignerControlData _divergence;
		private SelectableRealAssignerControlData _centerLevel;
		private SelectableRealAssignerControlData _surroundLevel;
		private SelectableRealAssignerControlData _lfeLevel;
		private LedSwitchAssignerControlViewModel _dummySwitchAlwaysTrue;
		
		public UpMixerViewModel()
		{
			AddChildren(
				Bias = new SelectableRealAssignerControlData(),
				Divergence = new SelectableRealAssignerControlData(),
				CentreLevel = new SelectableRealAssignerControlData(),
				SurroundLevel = new SelectableRealAssignerControlData(),
				LfeLevel = new SelectableRealAssignerControlData(),
				DummyAlwaysTrueSwitch = new LedSwitchAssignerControlViewModel());

			// Set after the switch is created, so it starts in the on state rather than its
			// default.
			DummyAlwaysTrueSwitch.BoolLedState = true;
		}
		
		/// <summary>
		/// Fixed rack type for this view model, independent of any control state.
		/// </summary>
		public EffectsRackType EffectType => EffectsRackType.UpMixer;

		
		
		public SelectableRealAssignerControlData Bias { get => _bias; private set => _bias = value; }

		public SelectableRealAssignerControlData Divergence { get => _divergence; private set => _divergence = value; }

		public SelectableRealAssignerControlData CentreLevel { get => _centerLevel; private set => _centerLevel = value; }

		public SelectableRealAssignerControlData SurroundLevel { get => _surroundLevel; private set => _surroundLevel = value; }

		public SelectableRealAssignerControlData LfeLevel { get => _lfeLevel; private set => _lfeLevel = value; }

		public LedSwitchAssignerControlViewModel DummyAlwaysTrueSwitch
		{
			get => _dummySwitchAlwaysTrue;
			private set => _dummySwitchAlwaysTrue = value;
		}


		public void LoadInScope(AssignerScope assignerScope)
		{
			// Scoped children are loaded before this view model binds its own controls, and they
			// all use the same scope.
			LoadAllScopedChildren(assignerScope);

			// The scope is not extended here, so these names resolve directly under the caller's
			// path.
			assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
			{
				{Bias, "Bias"} ,
				{Divergence, "Divergence"},
				{CentreLevel, "CentreLevel"},
				{SurroundLevel, "SurroundLevel"},
				{LfeLevel, "LfeLevel"}
			});
		}

	}
}
