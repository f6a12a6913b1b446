/*
 * Groups the view models behind a ping-pong delay panel. There are five real-valued parameters,
 * each with a value control and a selection control, plus an L/R flip switch, tempo, BPM, a
 * note-value enumeration and optional text labels for the five parameters. The constructor flags
 * decide whether the selection controls get loaded and whether label view models are created at
 * all. LoadInScope then binds every control it handles to the assigner scope by a fixed string
 * key. Both flags are read-only, so loading always follows what the constructor built.
 */
using PRIRORA.UIFramework.Assigner;


namespace PRIRORA.ViewModel.Effects.Delay
{
    public class PingPongDelayViewModel: PRIRORA.UIFramework.ViewModel, ILoadsWithinAssignerSpace
    {
        /// <summary>
        /// Both flags default to true. With makeLabelVMs false, the five label properties stay
        /// null, so any binding to them gets null.
        /// </summary>
        public PingPongDelayViewModel(bool makeSelectVMs = true, bool makeLabelVMs = true)
        {
            makeSelectionVMs = makeSelectVMs;
            makeLabelVMs_ = makeLabelVMs;
            Mix = new SelectableRealAssignerControlData();
            DelayTime = new SelectableRealAssignerControlData();
            DelayTimeOffset = new SelectableRealAssignerControlData();
            Feedback = new SelectableRealAssignerControlData();
            Width = new SelectableRealAssignerControlData();
            LRFlip = new LedSwitchAssignerControlViewModel();
            Tempo = new TempoButtonViewModel();
            BPM = new BPMViewModel();
            NoteValue = new EnumValueAssignerControlViewModel();

            if (makeLabelVMs_)
            {
                MixLabel = new LabelDisplayViewModel();
                DelayTimeLabel = new LabelDisplayViewModel();
                DelayTimeOffsetLabel = new LabelDisplayViewModel();
                FeedbackLabel = new LabelDisplayViewModel();
                WidthLabel = new LabelDisplayViewModel();
            }        
        }

        /// <summary>
        /// A call with no arguments binds to this overload rather than the optional-parameter one,
        /// and gives the same result as passing true for both flags.
        /// </summary>
        public PingPongDelayViewModel():this(true, true)
            {}

    
        #region Public Properties

        public SelectableRealAssignerControlData Mix { get; private set; }
        public SelectableRealAssignerControlData DelayTime { get; private set; }
        public SelectableRealAssignerControlData DelayTimeOffset { get; private set; }
        public SelectableRealAssignerControlData Feedback { get; private set; }
        public SelectableRealAssignerControlData Width { get; private set; }

        public LabelDisplayViewModel MixLabel { get; private set; }
        public LabelDisplayViewModel DelayTimeLabel { get; private set; }
        public LabelDisplayViewModel DelayTimeOffsetLabel { get; private set; }
        public LabelDisplayViewModel FeedbackLabel { get; private set; }
        public LabelDisplayViewModel WidthLabel { get; private set; }

        public LedSwitchAssignerControlViewModel LRFlip { get; private set; }
        public TempoButtonViewModel Tempo { get; private set; }
        public BPMViewModel BPM { get; private set; }

        public EnumValueAssignerControlViewModel NoteValue { get; private set; }

        #endregion

        #region ILoadsWithinAssignerSpace Members

        public void LoadInScope(AssignerScope assignerScope)
        {
            // The value controls load first, under keys equal to their property names.
            Mix.RealValueViewModel.ConfigureAndLoadAssignerControl(assignerScope, "Mix");
            DelayTime.RealValueViewModel.ConfigureAndLoadAssignerControl(assignerScope, "DelayTime");
            DelayTimeOffset.RealValueViewModel.ConfigureAndLoadAssignerControl(assignerScope, "DelayTimeOffset");
            Feedback.RealValueViewModel.ConfigureAndLoadAssignerControl(assignerScope, "Feedback");
            Width.RealValueViewModel.ConfigureAndLoadAssignerControl(assignerScope, "Width");
            LRFlip.ConfigureAndLoadAssignerControl(assignerScope, "LRFlip");
            Tempo.ConfigureAndLoadAssignerControl(assignerScope, "Tempo");
            // BPM is connected through ConnectToServer rather than
            // ConfigureAndLoadAssignerControl, still under the key "BPM".
            BPM.ConnectToServer(assignerScope, "BPM");
            NoteValue.ConfigureAndLoadAssignerControl(assignerScope, "NoteValue");

            // When this flag is false, no parameter's SelectViewModel is configured here. When it
            // is true, each key is the parameter name prefixed with "Select", for example
            // "SelectMix".
            if (makeSelectionVMs)
            {
                Mix.SelectViewModel.ConfigureAndLoadAssignerControl(assignerScope, "SelectMix");
                DelayTime.SelectViewModel.ConfigureAndLoadAssignerControl(assignerScope, "SelectDelayTime");
                DelayTimeOffset.SelectViewModel.ConfigureAndLoadAssignerControl(assignerScope, "SelectDelayTimeOffset");
                Feedback.SelectViewModel.ConfigureAndLoadAssignerControl(assignerScope, "SelectFeedback");
                Width.SelectViewModel.ConfigureAndLoadAssignerControl(assignerScope, "SelectWidth");
            }

            // This checks the same flag the constructor used, so the label view models are
            // non-null here. Loading them when they were never created would dereference null.
            if (makeLabelVMs_)
            {
                MixLabel.ConfigureAndLoadAssignerControl(assignerScope, "MixLabel");
                DelayTimeLabel.ConfigureAndLoadAssignerControl(assignerScope, "DelayTimeLabel");
                DelayTimeOffsetLabel.ConfigureAndLoadAssignerControl(assignerScope, "DelayTimeOffsetLabel");
                FeedbackLabel.ConfigureAndLoadAssignerControl(assignerScope, "FeedbackLabel");
                WidthLabel.ConfigureAndLoadAssignerControl(assignerScope, "WidthLabel");
            }
        }

        #endregion

        #region Private Fields
        /// <summary>
        /// Both fields are fixed at construction, so LoadInScope follows the same choices the
        /// constructor made.
        /// </summary>
        private readonly bool makeSelectionVMs;
        private readonly bool makeLabelVMs_;
        #endregion
    }
}
