namespace PRIRORA.Effects.ViewModels.Reverb
{
    using System.Collections.Generic;

    using PRIRORA.TalbeVik;

    using ViewModel;

    using UIFramework.Assigner;
    using PRIRORA.NetworkTypes;
    
    /// <summary>
    /// Full-size LeVerb model. It has eight selectable controls and no value labels, and it reports
    /// EffectsRackType.Reverb.
    /// </summary>
    public class LeVerbViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        #region Constructors

        public LeVerbViewModel()
        {
            // All eight controls are created here, so the properties are never null when
            // LoadInScope uses them as dictionary keys.
            this.AddChildren(
                this.Mix = new SelectableRealAssignerControlData(),
                this.Input = new SelectableRealAssignerControlData(),
                this.Pre = new SelectableRealAssignerControlData(),
                this.Room = new SelectableRealAssignerControlData(),
                this.Reflect = new SelectableRealAssignerControlData(),
                this.LoCut = new SelectableRealAssignerControlData(),
                this.HiCut = new SelectableRealAssignerControlData(),
                this.Output = new SelectableRealAssignerControlData());
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the EffectType property.
        /// </summary>
        public EffectsRackType EffectType
        {
            get { return EffectsRackType.Reverb; }
        }

        /// <summary>
        /// Gets the Mix property.
        /// </summary>
        public SelectableRealAssignerControlData Mix { get; private set; }

        /// <summary>
        /// Gets the Input property.
        /// </summary>
        public SelectableRealAssignerControlData Input { get; private set; }

        /// <summary>
        /// Gets the Pre property.
        /// </summary>
        public SelectableRealAssignerControlData Pre { get; private set; }

        /// <summary>
        /// Gets the Room property.
        /// </summary>
        public SelectableRealAssignerControlData Room { get; private set; }

        /// <summary>
        /// Gets the Reflect property.
        /// </summary>
        public SelectableRealAssignerControlData Reflect { get; private set; }

        /// <summary>
        /// Gets the LoCut property.
        /// </summary>
        public SelectableRealAssignerControlData LoCut { get; private set; }

        /// <summary>
        /// Gets the HiCut property.
        /// </summary>
        public SelectableRealAssignerControlData HiCut { get; private set; }

        /// <summary>
        /// Gets the Output property.
        /// </summary>
        public SelectableRealAssignerControlData Output { get; private set; }

        #endregion

        #region LoadInScope method

        /// <summary>
        /// Load all assignable controls for this window into the assigner scope.
        /// </summary>
        /// <param name="assignerScope">Primary scope for assigner controls.</param>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // These names are the keys that assignments are matched against. Mix, Input, Pre,
            // Room, Reflect and Output match the names in LeVerbSmallScreenViewModel. The filters
            // differ: they are "LoCut" and "HiCut" here but "LowPass" and "HighPass" on the small
            // screen. A change here has to be mirrored wherever these names are referenced.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
               { this.Mix,      "Mix" },
               { this.Input,    "Input" }, 
               { this.Pre,      "Pre" }, 
               { this.Room,     "Room" },
               { this.Reflect,  "Reflect" },
               { this.LoCut,    "LoCut" },
               { this.HiCut,    "HiCut" },
               { this.Output,   "Output" }
            });
            
        }

        #endregion LoadInScope method
    }

    /// <summary>
    /// ReverbDegenerate model with eight selectable controls and, optionally, one value label per
    /// control. The label flag is fixed at construction, and the same flag is checked again when
    /// registering. That keeps the set of registered controls in step with the set of children.
    /// </summary>
    public class ReverbDegenViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        #region Constructors

        /// <summary>
        /// Pass true to create the label children. With the default of false, all eight label
        /// properties stay null.
        /// </summary>
        public ReverbDegenViewModel(bool makeLabelViewModels = false)
        {
            this.makeLabelViewModels = makeLabelViewModels;
            this.AddChildren(
                this.Mix = new SelectableRealAssignerControlData(),
                this.PreDelay = new SelectableRealAssignerControlData(),
                this.Size = new SelectableRealAssignerControlData(),
                this.Damping = new SelectableRealAssignerControlData(),
                this.Texture = new SelectableRealAssignerControlData(),
                this.Amount = new SelectableRealAssignerControlData(),
                this.HpfFreq = new SelectableRealAssignerControlData(),
                this.LpfFreq = new SelectableRealAssignerControlData());

                // Without this flag the labels are never created. The same flag has to guard their
                // registration below, because a null label used as a dictionary key would throw.
                if (this.makeLabelViewModels)
                { 
                    this.AddChildren( 
                        this.MixLabel = new LabelDisplayViewModel(), 
                        this.PreDelayLabel = new LabelDisplayViewModel(), 
                        this.SizeLabel = new LabelDisplayViewModel(), 
                        this.DampingLabel = new LabelDisplayViewModel(), 
                        this.TextureLabel = new LabelDisplayViewModel(), 
                        this.AmountLabel = new LabelDisplayViewModel(),
                        this.HpfFreqLabel = new LabelDisplayViewModel(),
                        this.LpfFreqLabel = new LabelDisplayViewModel());
                }

        }
        #endregion

        #region Public Properties
        public EffectsRackType EffectType
        {
            get
            {
                return EffectsRackType.ReverbDegen;

            }
        }

        /// <summary>
        /// Gets the Mix property.
        /// </summary>
        public SelectableRealAssignerControlData Mix { get; private set; }

        /// <summary>
        /// Gets the PreDelay property.
        /// </summary>
        public SelectableRealAssignerControlData PreDelay { get; private set; }

        /// <summary>
        /// Gets the Size property.
        /// </summary>
        public SelectableRealAssignerControlData Size { get; private set; }

        /// <summary>
        /// Gets the Damping property.
        /// </summary>
        public SelectableRealAssignerControlData Damping { get; private set; }

        /// <summary>
        /// Gets the Texture property.
        /// </summary>
        public SelectableRealAssignerControlData Texture { get; private set; }

        /// <summary>
        /// Gets the Amount property.
        /// </summary>
        public SelectableRealAssignerControlData Amount { get; private set; }

        /// <summary>
        /// Gets the HpfFreq property.
        /// </summary>
        public SelectableRealAssignerControlData HpfFreq { get; private set; }

        /// <summary>
        /// Gets the LpfFreq property.
        /// </summary>
        public SelectableRealAssignerControlData LpfFreq { get; private set; }

        /// <summary>
        /// Gets the Mix label property.
        /// </summary>
        public LabelDisplayViewModel MixLabel { get; private set; }

        /// <summary>
        /// Gets the PreDelay label property.
        /// </summary>
        public LabelDisplayViewModel PreDelayLabel { get; private set; }

        /// <summary>
        /// Gets the Size label property.
        /// </summary>
        public LabelDisplayViewModel SizeLabel { get; private set; }

        /// <summary>
        /// Gets the Damping label property.
        /// </summary>
        public LabelDisplayViewModel DampingLabel { get; private set; }

        /// <summary>
        /// Gets the Texture label property.
        /// </summary>
        public LabelDisplayViewModel TextureLabel { get; private set; }

        /// <summary>
        /// Gets the Amount label property.
        /// </summary>
        public LabelDisplayViewModel AmountLabel { get; private set; }

        /// <summary>
        /// Gets the HpfFreq label property.
        /// </summary>
        public LabelDisplayViewModel HpfFreqLabel { get; private set; }

        /// <summary>
        /// Gets the LpfFreq label property.
        /// </summary>
        public LabelDisplayViewModel LpfFreqLabel { get; private set; }

        /// <summary>
        /// This is readonly so the choice made in the constructor still holds when LoadInScope
        /// runs. Both the children and the registered names depend on it.
        /// </summary>
        private readonly bool makeLabelViewModels;

        #endregion

        #region LoadInScope method
        /// <summary>
        /// Load all assignable controls for this window into the assigner scope.
        /// </summary>
        /// <param name="assignerScope">Primary scope for assigner controls.</param>
        public virtual void LoadInScope(AssignerScope assignerScope)
        {
            // The controls are registered on every call, whatever the flag, under names identical
            // to their property names.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
               { this.Mix,      "Mix" },
               { this.PreDelay, "PreDelay" }, 
               { this.Size,     "Size" }, 
               { this.Damping,  "Damping" },
               { this.Texture,  "Texture" },
               { this.Amount,   "Amount" },
               { this.HpfFreq,  "HpfFreq" },
               { this.LpfFreq,  "LpfFreq" }
            });

            // Labels are registered only when they exist. They go in as a second batch, each under
            // its control's name plus "Display", for example "MixDisplay" for MixLabel.
            if (this.makeLabelViewModels)
            {
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                   { this.MixLabel,      "MixDisplay" },
                   { this.PreDelayLabel, "PreDelayDisplay" }, 
                   { this.SizeLabel,     "SizeDisplay" }, 
                   { this.DampingLabel,  "DampingDisplay" },
                   { this.TextureLabel,  "TextureDisplay" },
                   { this.AmountLabel,   "AmountDisplay" },
                   { this.HpfFreqLabel,  "HpfFreqDisplay" },
                   { this.LpfFreqLabel,  "LpfFreqDisplay" }
                });
            }
        }

        #endregion LoadInScope method
    }
}
