/*
 * Builds the view-model tree for the classic flanger panel. Four real-valued controls and two LED
 * switches are created in the constructor, added as children, and later passed to an assigner
 * scope under their own property names by LoadInScope. Four label displays take part in both steps
 * only when requested, and one readonly flag keeps the two steps in agreement.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Modulation
{
	public class FlangerClassicViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		public EffectsRackType EffectType => EffectsRackType.FlangerClassic;
		public SelectableRealAssignerControlData Mix { get; private set; }
		public SelectableRealAssignerControlData ModRate { get; private set; }
		public SelectableRealAssignerControlData ModDepth { get; private set; }
        public SelectableRealAssignerControlData Feedback { get; private set; }
        public LedSwitchAssignerControlViewModel CurveSine { get; private set; }
        public LedSwitchAssignerControlViewModel CurveTriangle { get; private set; }
        public LabelDisplayViewModel MixDisplay { get; private set; }
        public LabelDisplayViewModel ModRateDisplay { get; private set; }
        public LabelDisplayViewModel ModDepthDisplay { get; private set; }
        public LabelDisplayViewModel FeedbackDisplay { get; private set; }

        /// <summary>
        /// With the default of false, the four display properties stay null for the whole life of
        /// the object.
        /// </summary>
        public FlangerClassicViewModel(bool makeLabelDisplayViewModels = false)
		{
            // This is stored before anything else because the check below reads the field rather
            // than the parameter, and LoadInScope later depends on the same value.
            makeLabelDisplays = makeLabelDisplayViewModels;
            AddChildren(
                Mix = new SelectableRealAssignerControlData(),
                ModRate = new SelectableRealAssignerControlData(),
                ModDepth = new SelectableRealAssignerControlData(),
                Feedback = new SelectableRealAssignerControlData(),
                CurveSine = new LedSwitchAssignerControlViewModel(),
                CurveTriangle = new LedSwitchAssignerControlViewModel());

			if (makeLabelDisplays)
			{
                AddChildren(
                    MixDisplay = new LabelDisplayViewModel(),
                    ModRateDisplay = new LabelDisplayViewModel(),
                    ModDepthDisplay = new LabelDisplayViewModel(),
                    FeedbackDisplay = new LabelDisplayViewModel());
			}
		}

		/// <summary>
		/// This is virtual so that a derived panel can replace or extend the registration. Each key
		/// comes from nameof, so renaming a property also renames the key it is registered under.
		/// </summary>
		public virtual void LoadInScope(AssignerScope assignerScope)
		{
			assignerScope.BuildAssignerControls(new()
			{
				{ Mix, nameof(Mix) },
				{ ModRate, nameof(ModRate) },
                { ModDepth, nameof(ModDepth) },
                { Feedback, nameof(Feedback) },
                { CurveSine, nameof(CurveSine) },
                { CurveTriangle, nameof(CurveTriangle) }
            });

			// The displays are skipped when the constructor never created them, so null display
			// properties are never handed to the scope.
			if (makeLabelDisplays)
			{
				assignerScope.BuildAssignerControls(new()
				{
					{ MixDisplay, nameof(MixDisplay) },
					{ ModRateDisplay, nameof(ModRateDisplay) },
                    { ModDepthDisplay, nameof(ModDepthDisplay) },
                    { FeedbackDisplay, nameof(FeedbackDisplay) }
                });
			}
		}

        private readonly bool makeLabelDisplays;
	}
}
