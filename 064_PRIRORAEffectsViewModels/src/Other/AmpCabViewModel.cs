/*
 * Represents the amp-and-cabinet effect. Eight selectable gain and tone parameters are always
 * created and bound, while a matching set of eight label view models exists only when the
 * constructor asks for them. The flag is kept so that LoadInScope binds the labels under the same
 * condition the constructor created them.
 */
namespace PRIRORA.Effects.ViewModels.Other
{
    using NetworkTypes;
    using UIFramework.Assigner;

    public class AmpCabViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Copy of the constructor argument that LoadInScope reads again; it fixes at construction
        /// time whether the label children exist.
        /// </summary>
        private readonly bool makeLabelViewModel = false;

        /// <summary>
        /// Defaults to false, so a caller that passes nothing gets the eight parameters and no
        /// labels.
        /// </summary>
        public AmpCabViewModel(bool makeLabelViewModel = false)
        {
            this.makeLabelViewModel = makeLabelViewModel;

            AddChildren(
                PreGain = new SelectableRealAssignerControlData(),
                Buzz = new SelectableRealAssignerControlData(),
                Punch = new SelectableRealAssignerControlData(),
                Crunch = new SelectableRealAssignerControlData(),
                Drive = new SelectableRealAssignerControlData(),
                Low = new SelectableRealAssignerControlData(),
                High = new SelectableRealAssignerControlData(),
                PostGain = new SelectableRealAssignerControlData());

            // When the flag is set, the labels are registered in a second AddChildren call, after
            // the eight parameters.
            if (this.makeLabelViewModel)
            {

                AddChildren(
                    PreGainLabel = new LabelDisplayViewModel(),
                    BuzzLabel = new LabelDisplayViewModel(),
                    PunchLabel = new LabelDisplayViewModel(),
                    CrunchLabel = new LabelDisplayViewModel(),
                    DriveLabel = new LabelDisplayViewModel(),
                    LowLabel = new LabelDisplayViewModel(),
                    HighLabel = new LabelDisplayViewModel(),
                    PostGainLabel = new LabelDisplayViewModel());
            }
        }

        public EffectsRackType EffectType => EffectsRackType.AmpCab;

        public SelectableRealAssignerControlData PreGain { get; private set; }

        public SelectableRealAssignerControlData Buzz { get; private set; }

        public SelectableRealAssignerControlData Punch { get; private set; }

        public SelectableRealAssignerControlData Crunch { get; private set; }

        public SelectableRealAssignerControlData Drive { get; private set; }

        public SelectableRealAssignerControlData Low { get; private set; }

        public SelectableRealAssignerControlData High { get; private set; }

        public SelectableRealAssignerControlData PostGain { get; private set; }

        /// <summary>
        /// These eight label properties stay null when makeLabelViewModel is false, so any code
        /// that reads them must check for that.
        /// </summary>
        public LabelDisplayViewModel PreGainLabel { get; private set; }

        public LabelDisplayViewModel BuzzLabel { get; private set; }

        public LabelDisplayViewModel PunchLabel { get; private set; }

        public LabelDisplayViewModel CrunchLabel { get; private set; }

        public LabelDisplayViewModel DriveLabel { get; private set; }

        public LabelDisplayViewModel LowLabel { get; private set; }

        public LabelDisplayViewModel HighLabel { get; private set; }

        public LabelDisplayViewModel PostGainLabel { get; private set; }

        #region ILoadsInAssignerScope implementation

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Each parameter binds to the name equal to its property name, for example PreGain to
            // "PreGain". All eight are bound whatever the flag says.
            assignerScope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
            {
                { PreGain, "PreGain" },
                { Buzz, "Buzz" },
                { Punch, "Punch" },
                { Crunch, "Crunch" },
                { Drive, "Drive" },
                { Low, "Low" },
                { High, "High" },
                { PostGain, "PostGain" }
            });

            // This guard is required: without it the label properties would be null keys, and the
            // Dictionary collection initializer would throw ArgumentNullException before any
            // binding happened.
            if (makeLabelViewModel)
            {
                // Label names add a "Label" suffix to the parameter name, for example Buzz binds
                // to "Buzz" and BuzzLabel to "BuzzLabel".
                assignerScope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
                {
                    { PreGainLabel, "PreGainLabel" },
                    { BuzzLabel, "BuzzLabel" },
                    { PunchLabel, "PunchLabel" },
                    { CrunchLabel, "CrunchLabel" },
                    { DriveLabel, "DriveLabel" },
                    { LowLabel, "LowLabel" },
                    { HighLabel, "HighLabel" },
                    { PostGainLabel, "PostGainLabel" }
                });
            }
        }

        #endregion
    }
}
