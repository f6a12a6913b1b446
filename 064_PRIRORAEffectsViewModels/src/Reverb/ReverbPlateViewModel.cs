/*
 * Builds a plate reverb editor from eight real-valued assigner controls and, when the constructor
 * flag is set, eight matching label displays. Both groups go to AddChildren at construction.
 * LoadInScope maps each control to a string key and passes the map to the scope's
 * BuildAssignerControls, and does the same for the labels only when the flag was set. The flag
 * lives in a readonly field, so construction and loading agree on whether labels exist.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.Effects.ViewModels.Reverb
{
    public class ReverbPlateViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// The constructor and LoadInScope both read this flag, and it cannot change after
        /// construction. As a result, the label properties stay either all set or all null for the
        /// object's lifetime.
        /// </summary>
        private readonly bool makeLabelViewModels;

        public ReverbPlateViewModel(bool makeLabelViewModels = false)
        {
            this.makeLabelViewModels = makeLabelViewModels;
            AddChildren(
                Mix = new SelectableRealAssignerControlData(),
                VerbMix = new SelectableRealAssignerControlData(),
                Size = new SelectableRealAssignerControlData(),
                Decay = new SelectableRealAssignerControlData(),
                Diffusion = new SelectableRealAssignerControlData(),
                DampLo = new SelectableRealAssignerControlData(),
                DampHi = new SelectableRealAssignerControlData(),
                Colour = new SelectableRealAssignerControlData());

            // When the flag is false, the eight label properties stay null.
            if (makeLabelViewModels)
            {
                AddChildren(
                    MixLabel = new LabelDisplayViewModel(),
                    VerbMixLabel = new LabelDisplayViewModel(),
                    SizeLabel = new LabelDisplayViewModel(),
                    DecayLabel = new LabelDisplayViewModel(),
                    DiffusionLabel = new LabelDisplayViewModel(),
                    DampLoLabel = new LabelDisplayViewModel(),
                    DampHiLabel = new LabelDisplayViewModel(),
                    ColourLabel = new LabelDisplayViewModel()
                    );
            }
        }
        
        /// <summary>
        /// Fixed to the plate rack type, whereas the hall view model takes its type from the
        /// caller.
        /// </summary>
        public EffectsRackType EffectType => EffectsRackType.ReverbPlate;

        public SelectableRealAssignerControlData Mix { get; private set; }
        public SelectableRealAssignerControlData VerbMix { get; private set; }
        public SelectableRealAssignerControlData Size { get; private set; }
        public SelectableRealAssignerControlData Decay { get; private set; }
        public SelectableRealAssignerControlData Diffusion { get; private set; }
        public SelectableRealAssignerControlData DampLo { get; private set; }
        public SelectableRealAssignerControlData DampHi { get; private set; }
        public SelectableRealAssignerControlData Colour { get; private set; }

        public LabelDisplayViewModel MixLabel { get; private set; }
        public LabelDisplayViewModel VerbMixLabel { get; private set; }
        public LabelDisplayViewModel SizeLabel { get; private set; }
        public LabelDisplayViewModel DecayLabel { get; private set; }
        public LabelDisplayViewModel DiffusionLabel { get; private set; }
        public LabelDisplayViewModel DampLoLabel { get; private set; }
        public LabelDisplayViewModel DampHiLabel { get; private set; }
        public LabelDisplayViewModel ColourLabel { get; private set; }

        /// <summary>
        /// This method is virtual, so a subclass can override it. An override that does not call
        /// this base method would skip building both the controls and the labels.
        /// </summary>
        public virtual void LoadInScope(AssignerScope assignerScope)
        {
            // Several keys differ from the property names: VerbMix is sent as "ErVerbMix" and Size
            // as "VerbSize". The damping keys are "VerbDampLow" and "VerbDampHigh", not the hall's
            // "VerbDampingLow" and "VerbDampingHigh".
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Mix, "Mix" },
                { VerbMix, "ErVerbMix" },
                { Size, "VerbSize" },
                { Decay, "VerbDecay" },
                { Diffusion, "VerbDiffusion" },
                { DampLo, "VerbDampLow" },
                { DampHi, "VerbDampHigh" },
                { Colour, "VerbColour" },
            });

            // This guard is required because, without labels, every key here would be null, and
            // Dictionary throws ArgumentNullException on a null key.
            if (makeLabelViewModels)
            {
                // Each label key is its control's key with "Display" appended; for example,
                // "VerbColour" becomes "VerbColourDisplay".
                assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { MixLabel, "MixDisplay" },
                    { VerbMixLabel, "ErVerbMixDisplay" },
                    { SizeLabel, "VerbSizeDisplay" },
                    { DecayLabel, "VerbDecayDisplay" },
                    { DiffusionLabel, "VerbDiffusionDisplay" },
                    { DampLoLabel, "VerbDampLowDisplay" },
                    { DampHiLabel, "VerbDampHighDisplay" },
                    { ColourLabel, "VerbColourDisplay" },
                });
            }
        }
    }
}
