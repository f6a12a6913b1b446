/*
 * Builds the phase scope front panel view model for one effect rack type. The constructor creates
 * the basic panel, the zoom control and two phase invert switches, and adds a Lissajous or
 * jellyfish graph only when the type calls for it. LoadInScope then loads the basic panel and the
 * chosen graph under prefixed names and builds the panel's own controls.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Tools.PhaseScope
{
	public class PhaseScopeFrontPanelViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		public PhaseScopeFrontPanelViewModel(EffectsRackType effectType)
		{
			// Stored first because the graph checks below, and later LoadInScope, branch on it.
			EffectType = effectType;
			AddChildren(
				PhaseScopeBasic = new PhaseScopeBasicFrontPanelVm(),
				Zoom = new SelectableRealAssignerControlData(),
				XPhaseInvert = new LedSwitchAssignerControlViewModel(),
				YPhaseInvert = new LedSwitchAssignerControlViewModel()
				);

			// For any other rack type neither graph is created and both graph properties stay
			// null. A value cannot match both checks, so at most one graph exists.
			if(EffectType == EffectsRackType.LissajousPhaseScope)
			{
				AddChildren(LissaGraph = new LissajousGraphViewModel());
			}
			if(EffectType == EffectsRackType.JellyfishPhaseScope)
			{
				AddChildren(JellyfishGraph = new JellyfishGraphViewModel());
			}
		}

		public EffectsRackType EffectType { get; private set; }

		public PhaseScopeBasicFrontPanelVm PhaseScopeBasic { get; private set; }

		public SelectableRealAssignerControlData Zoom {get; private set;}

		public LedSwitchAssignerControlViewModel XPhaseInvert { get; private set; }
		public LedSwitchAssignerControlViewModel YPhaseInvert { get; private set; }

		public LissajousGraphViewModel LissaGraph { get; private set; }

		public JellyfishGraphViewModel JellyfishGraph { get; private set; }

		public void LoadInScope(AssignerScope assignerScope)
		{
			// The basic panel loads under the "BasicPanel." prefix, apart from the zoom and invert
			// controls, which are built directly in this scope.
			assignerScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
				{
					{"BasicPanel.", PhaseScopeBasic}
				});

			// Create Assigner Controls
			assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {Zoom, "Zoom"},
                    {XPhaseInvert, "XPhaseInvert" },
                    {YPhaseInvert, "YPhaseInvert" }
                });

		    // This repeats the constructor's EffectType test, so JellyfishGraph is never null when
		    // it is loaded here. Without the check, null would be passed for other types.
		    if(EffectType == EffectsRackType.JellyfishPhaseScope)
		    {
		    	assignerScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
                {
                    {"JellyfishGraph.", JellyfishGraph}
                });
		    }

		    if(EffectType == EffectsRackType.LissajousPhaseScope)
		    {
		    	assignerScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope>
                {
                    {"LissajousGraph.", LissaGraph}
                });
		    }
		}
	}
}
