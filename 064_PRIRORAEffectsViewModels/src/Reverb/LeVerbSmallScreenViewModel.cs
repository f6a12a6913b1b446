namespace PRIRORA.Effects.ViewModels.Reverb
{
    using System.Collections.Generic;

    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.UIFramework;

    /// <summary>
    /// Screen model for the small LeVerb screen. Each of the eight adjustable controls has a
    /// matching value label, and all sixteen are registered under fixed names so hardware or
    /// on-screen controls can be assigned to them.
    /// </summary>
    public class LeVerbSmallScreenViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        #region Constructors

        public LeVerbSmallScreenViewModel()
        {
            // Every control is created and added as a child in one call, so all properties are
            // non-null once construction ends. LoadInScope relies on this because it passes each
            // one as a dictionary key.
            this.AddChildren(
                this.Input = new RealAssignerControlViewModel(),
                this.PreDelay = new RealAssignerControlViewModel(),
                this.RoomSize = new RealAssignerControlViewModel(),
                this.Damping = new RealAssignerControlViewModel(),
                this.HighPassFilter = new RealAssignerControlViewModel(),
                this.LowPassFilter = new RealAssignerControlViewModel(),
                this.Output = new RealAssignerControlViewModel(),
                this.WetDryMix = new RealAssignerControlViewModel(),
                this.InputDisplay = new LabelDisplayViewModel(),
                this.PreDelayDisplay = new LabelDisplayViewModel(),
                this.RoomSizeDisplay = new LabelDisplayViewModel(),
                this.DampingDisplay = new LabelDisplayViewModel(),
                this.HighPassFilterDisplay = new LabelDisplayViewModel(),
                this.LowPassFilterDisplay = new LabelDisplayViewModel(),
                this.OutputDisplay = new LabelDisplayViewModel(),
                this.WetDryMixDisplay = new LabelDisplayViewModel());
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the LeVerbImage property.
        /// </summary>
        public string LeVerbImage { get { return "Reverb\\LeVerb\\LeVerb-57.png"; } }

        /// <summary>
        /// Gets the Input Gain property.
        /// </summary>
        public RealAssignerControlViewModel Input { get; private set; }

        /// <summary>
        /// Gets the Pre Delay Gain property.
        /// </summary>
        public RealAssignerControlViewModel PreDelay { get; private set; }

        /// <summary>
        /// Gets Room Size Gain property.
        /// </summary>
        public RealAssignerControlViewModel RoomSize { get; private set; }

        /// <summary>
        /// Gets the Damping Gain property.
        /// </summary>
        public RealAssignerControlViewModel Damping { get; private set; }

        /// <summary>
        /// Gets the HighPassFilter Gain property.
        /// </summary>
        public RealAssignerControlViewModel HighPassFilter { get; private set; }

        /// <summary>
        /// Gets the LowPassFilter Gain property.
        /// </summary>
        public RealAssignerControlViewModel LowPassFilter { get; private set; }

        /// <summary>
        /// Gets the Output Gain property.
        /// </summary>
        public RealAssignerControlViewModel Output { get; private set; }

        /// <summary>
        /// Gets the WetDryMix Gain property.
        /// </summary>
        public RealAssignerControlViewModel WetDryMix { get; private set; }

        /// <summary>
        /// Gets the Input Display property.
        /// </summary>
        public LabelDisplayViewModel InputDisplay { get; private set; }

        /// <summary>
        /// Gets the Pre Delay Display property.
        /// </summary>
        public LabelDisplayViewModel PreDelayDisplay { get; private set; }

        /// <summary>
        /// Gets Room Size Display property.
        /// </summary>
        public LabelDisplayViewModel RoomSizeDisplay { get; private set; }

        /// <summary>
        /// Gets the Damping Display property.
        /// </summary>
        public LabelDisplayViewModel DampingDisplay { get; private set; }

        /// <summary>
        /// Gets the HighPassFilter Display property.
        /// </summary>
        public LabelDisplayViewModel HighPassFilterDisplay { get; private set; }

        /// <summary>
        /// Gets the LowPassFilter Display property.
        /// </summary>
        public LabelDisplayViewModel LowPassFilterDisplay { get; private set; }

        /// <summary>
        /// Gets the Output Display property.
        /// </summary>
        public LabelDisplayViewModel OutputDisplay { get; private set; }

        /// <summary>
        /// Gets the WetDryMix Display property.
        /// </summary>
        public LabelDisplayViewModel WetDryMixDisplay { get; private set; }

        #endregion

        #region LoadInScope method

        /// <summary>
        /// Load all assignable controls for this window into the assigner scope.
        /// </summary>
        /// <param name="assignerScope">Primary scope for assigner controls.</param>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Each name here is the key that assignments use to find a control. Renaming one would
            // leave saved or hardware assignments for it unresolved. Damping is registered as
            // "Reflect" and PreDelay as "Pre", the same names LeVerbViewModel uses for its
            // Damping-like and pre-delay controls. Each display takes its control's name plus
            // "Display". The map is keyed by control instance, so every property has to be a
            // distinct object by the time this runs. A null property would throw when the
            // dictionary is built.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
               { this.Input,               "Input" },
               { this.PreDelay,            "Pre" },
               { this.RoomSize,            "Room" },
               { this.Damping,             "Reflect" },
               { this.LowPassFilter,       "LowPass" },
               { this.HighPassFilter,      "HighPass" },
               { this.Output,              "Output" },
               { this.WetDryMix,           "Mix" },
               { this.InputDisplay,        "InputDisplay" },
               { this.PreDelayDisplay,     "PreDisplay" },
               { this.RoomSizeDisplay,     "RoomDisplay" },
               { this.DampingDisplay,      "ReflectDisplay" },
               { this.LowPassFilterDisplay,"LowPassDisplay" },
               { this.HighPassFilterDisplay,"HighPassDisplay" },
               { this.OutputDisplay,       "OutputDisplay" },
               { this.WetDryMixDisplay,    "MixDisplay" }
            });
        }

        #endregion LoadInScope method

    }
}
