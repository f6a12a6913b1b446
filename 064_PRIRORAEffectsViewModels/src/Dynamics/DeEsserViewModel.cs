/*
 * Builds the view model tree for a de-esser effect panel. The constructor creates three
 * real-valued controls, six LED switches and an attenuation meter, and adds them as children. It
 * can also add three label displays. LoadInScope then binds each child to a control name in the
 * given assigner scope. The constructor flag is kept so that LoadInScope binds the labels only
 * when they were created.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Dynamics
{
    public class DeEsserViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
		#region Fields

	    /// <summary>
	    /// Set once in the constructor, so the label children and their scope bindings always
	    /// agree.
	    /// </summary>
	    private readonly bool _makeLabelViewModels;

	    #endregion
        #region Constructors

        public DeEsserViewModel(bool makeLabelViewModels = false)
        {
			_makeLabelViewModels = makeLabelViewModels;

		    // Each property is assigned inside the argument list, so every child is stored and
		    // registered as a child in one step.
		    AddChildren(
			 Threshold = new SelectableRealAssignerControlData(),
			 Ratio = new SelectableRealAssignerControlData(),
			 Freq = new SelectableRealAssignerControlData(),
			 CompModeBandSplit = new LedSwitchAssignerControlViewModel(),
			 CompModeBroadBand = new LedSwitchAssignerControlViewModel(),
			 FilterTypeHighPass = new LedSwitchAssignerControlViewModel(),
			 FilterTypeBandPass = new LedSwitchAssignerControlViewModel(),
			 SideChainSolo = new LedSwitchAssignerControlViewModel(),
			 UseExternalKey = new LedSwitchAssignerControlViewModel(),
			 AttenuationMeter = new MeterViewModel()
		 );

			if (_makeLabelViewModels)
			{
				AddChildren(
					ThresholdLabel = new LabelDisplayViewModel(),
					RatioLabel = new LabelDisplayViewModel(),
					FreqLabel = new LabelDisplayViewModel()
					);
			}
		}
        #endregion
        #region Properties
        /// <summary>
        /// Constant, so the rack type does not depend on any control state.
        /// </summary>
        public EffectsRackType EffectType
        {
            get
            {
                return EffectsRackType.DeEsser;
            }
        }
        public SelectableRealAssignerControlData Threshold { get; private set; }

	    public SelectableRealAssignerControlData Ratio { get; private set; }

	    public SelectableRealAssignerControlData Freq { get; private set; }

        public LedSwitchAssignerControlViewModel CompModeBandSplit { get; private set; }

        public LedSwitchAssignerControlViewModel CompModeBroadBand { get; private set; }

        public LedSwitchAssignerControlViewModel FilterTypeHighPass { get; private set; }

        public LedSwitchAssignerControlViewModel FilterTypeBandPass { get; private set; }

        public LedSwitchAssignerControlViewModel SideChainSolo { get; private set; }

        public LedSwitchAssignerControlViewModel UseExternalKey { get; private set; }

        public MeterViewModel AttenuationMeter { get; private set; }

        /// <summary>
        /// This and the next two label properties stay null unless the constructor was called with
        /// makeLabelViewModels true.
        /// </summary>
        public LabelDisplayViewModel ThresholdLabel { get; private set; }

        public LabelDisplayViewModel RatioLabel { get; private set; }

        public LabelDisplayViewModel FreqLabel { get; private set; }
	    #endregion

	    public void LoadInScope(AssignerScope assignerScope)
	    {
			// Keys are the child instances and values are the control names they bind to. For
			// example, CompModeBandSplit binds to "Split" and FilterTypeHighPass to "HP".
			assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
			{
				{Threshold, "Threshold"},
				{Ratio, "Ratio"},
				{Freq, "Freq"},
				{CompModeBandSplit, "Split"},
				{CompModeBroadBand, "Broad"},
				{FilterTypeHighPass, "HP"},
				{FilterTypeBandPass, "BP"},
				{SideChainSolo, "SideChainSoloButton"},
				{UseExternalKey, "UseExternalKeyButton"},
				{AttenuationMeter, "AttenuationMeter"}
		});

		    // Skipping this block when the labels were not built matters, because adding their
		    // null properties as dictionary keys would throw ArgumentNullException.
		    if (_makeLabelViewModels)
		    {
				assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
				{
					{ThresholdLabel, "ThresholdDisplay"},
					{RatioLabel, "RatioDisplay"},
					{FreqLabel, "FreqDisplay"}
				});
			}
		}
    }
}
