using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.ViewModel.Effects.Dynamics
{
    /// <summary>
    /// The assigner view model for the LMC effect is responsible for defining and initializing the
    /// UI assigner controls which allow for the mapping of the LMC EQ OSC controls. It also
    /// acts as the glue between the assigner control view models and the front end UI controls
    /// </summary>
    public class LmcViewModel :ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// The properties are assigned inline inside the AddChildren call. Each one is therefore
        /// both registered as a child and held by its property. LoadInScope depends on these
        /// instances, so it must run after construction.
        /// </summary>
        public LmcViewModel() : base()
        {
            AddChildren(ScSolo = new LedSwitchAssignerControlViewModel(),
            UseExternalKey = new LedSwitchAssignerControlViewModel(),
            Mix = new SelectableRealAssignerControlData(),
            Compression = new SelectableRealAssignerControlData(),
            MakeUp = new SelectableRealAssignerControlData(),
            EqMode = new LedSwitchAssignerControlViewModel());
        }

        // EffectsRack type is used in the naming of OSC addresses for this effect.
        public EffectsRackType EffectType { get { return EffectsRackType.ListenMicComp; } }

        #region Front End UI Data
        /// <summary>
        /// This is a relative path with Windows separators, resolved against the front end's image
        /// root.
        /// </summary>
        public string LmcImage{ get { return @"Dynamics\LMC\LMC-visual-57.png"; } }

        #endregion

        #region OSC Input Assigners

        // To add new OSC addresses to the controls exposed by the LMC EQ, add a new UI element
        // to the xml configuration file, then construct a new assigner control view model here,
        // add the new view model to the initialization list in "LoadInScope" and pass the string
        // version of the OSC address along with it.

        public LedSwitchAssignerControlViewModel ScSolo { get; private set; }
        
        public LedSwitchAssignerControlViewModel UseExternalKey { get; private set; }
        
        public SelectableRealAssignerControlData Mix { get; private set; }

        public SelectableRealAssignerControlData Compression { get; private set; }

        public SelectableRealAssignerControlData MakeUp { get; private set; }

        public LedSwitchAssignerControlViewModel EqMode { get; private set; }
        #endregion

        /// <summary>
        /// The address strings differ from some property names: Compression is "Comp" and EqMode is
        /// "EQButton". Renaming a property leaves its address unchanged, and changing a string
        /// breaks existing mappings.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Each view model must be a distinct instance. The dictionary rejects a duplicate key,
            // so sharing one instance between two addresses would throw here.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {ScSolo, "ScSolo"},
                {UseExternalKey, "UseExternalKey"},
                {Mix, "Mix"},
                {Compression, "Comp"},
                {MakeUp, "MakeUp"},
                {EqMode, "EQButton"}
            });
        }
    }
}
