/*
 * Builds the view-model tree for the envelope flanger panel, which has five real-valued controls
 * and no LED switches. The controls are created and added as children in the constructor, and
 * LoadInScope then passes each one to an assigner scope paired with its property name. Five
 * matching label displays are created and registered only when the constructor flag asks for them.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Modulation
{
	public class FlangerEnvelopeViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		/// <summary>
		/// This is a fixed rack identifier that does not depend on any instance state.
		/// </summary>
		public EffectsRackType EffectType => EffectsRackType.FlangerEnvelope;
		public SelectableRealAssignerControlData Mix { get; private set; }
		public SelectableRealAssignerControlData ModDepth { get; private set; }
		public SelectableRealAssignerControlData Feedback { get; private set; }
        public SelectableRealAssignerControlData Threshold { get; private set; }
		public SelectableRealAssignerControlData Sensitivity { get; private set; }
        public LabelDisplayViewModel MixDisplay { get; private set; }
        public LabelDisplayViewModel ModDepthDisplay { get; private set; }
        public LabelDisplayViewModel FeedbackDisplay { get; private set; }
        public LabelDisplayViewModel ThresholdDisplay { get; private set; }
        public LabelDisplayViewModel SensitivityDisplay { get; private set; }

        /// <summary>
        /// If the displays are not requested, every Display property here remains null.
        /// </summary>
        public FlangerEnvelopeViewModel(bool makeLabelDisplayViewModels = false)
		{
            // This is assigned before the check on the next statements, which reads the field, so
            // the order matters. If it were assigned later, the field would still be false at that
            // check and no displays would be built.
            makeLabelDisplays = makeLabelDisplayViewModels;
            AddChildren(
                Mix = new SelectableRealAssignerControlData(),
                ModDepth = new SelectableRealAssignerControlData(),
                Feedback = new SelectableRealAssignerControlData(),
                Threshold = new SelectableRealAssignerControlData(),
                Sensitivity = new SelectableRealAssignerControlData());

			if (makeLabelDisplays)
			{
                AddChildren(
                    MixDisplay = new LabelDisplayViewModel(),
                    ModDepthDisplay = new LabelDisplayViewModel(),
                    FeedbackDisplay = new LabelDisplayViewModel(),
                    ThresholdDisplay = new LabelDisplayViewModel(),
                    SensitivityDisplay = new LabelDisplayViewModel());
			}
		}

		/// <summary>
		/// Registration happens in two calls: the controls are always registered, while the
		/// displays are registered only when the flag is set. A derived class may override this
		/// method.
		/// </summary>
		public virtual void LoadInScope(AssignerScope assignerScope)
		{
			assignerScope.BuildAssignerControls(new()
			{
				{ Mix, nameof(Mix) },
				{ ModDepth, nameof(ModDepth) },
                { Feedback, nameof(Feedback) },
                { Threshold, nameof(Threshold) },
                { Sensitivity, nameof(Sensitivity) }
            });

			// This repeats the constructor's condition so that registration matches exactly the
			// set of objects that were built.
			if (makeLabelDisplays)
			{
				assignerScope.BuildAssignerControls(new()
				{
					{ MixDisplay, nameof(MixDisplay) },
					{ ModDepthDisplay, nameof(ModDepthDisplay) },
                    { FeedbackDisplay, nameof(FeedbackDisplay) },
                    { ThresholdDisplay, nameof(ThresholdDisplay) },
                    { SensitivityDisplay, nameof(SensitivityDisplay) }
                });
			}
		}

        /// <summary>
        /// This is readonly and written only in the constructor, so construction and scope loading
        /// always see the same value.
        /// </summary>
        private readonly bool makeLabelDisplays;
	}
}
