/*
 * Extends the bass amp view model with seven text displays that are created in the constructor and
 * bound after the base bindings, under scope names equal to their property names.
 */
namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    using System.Collections.Generic;
    using PRIRORA.Effects.ViewModels.Other;
    using PRIRORA.UIFramework.Assigner;

    public class TabletBassAmpViewModel : BassAmpViewModel
    {
        /// <summary>
        /// Each display is assigned only in the constructor and bound in LoadInScope.
        /// </summary>
        public LabelDisplayViewModel TrebleDisplay { get; private set; }
        public LabelDisplayViewModel MidDisplay { get; private set; }
        public LabelDisplayViewModel BassDisplay { get; private set; }
        public LabelDisplayViewModel BlendDisplay { get; private set; }
        public LabelDisplayViewModel PresenceDisplay { get; private set; }
        public LabelDisplayViewModel DriveDisplay { get; private set; }
        public LabelDisplayViewModel PostGainDisplay { get; private set; }

        /// <summary>
        /// The displays are plain properties, not children added through AddChildren.
        /// </summary>
        public TabletBassAmpViewModel()
            : base(false)
        {
            TrebleDisplay = new LabelDisplayViewModel();
            MidDisplay = new LabelDisplayViewModel();
            BassDisplay = new LabelDisplayViewModel();
            BlendDisplay = new LabelDisplayViewModel();
            PresenceDisplay = new LabelDisplayViewModel();
            DriveDisplay = new LabelDisplayViewModel();
            PresenceDisplay = new LabelDisplayViewModel();
            PostGainDisplay = new LabelDisplayViewModel();
        }


        /// <summary>
        /// Base bindings are made first, then each display binds to the name matching its property;
        /// for example, TrebleDisplay binds to TrebleDisplay.
        /// </summary>
        public override void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> 
            {
                {TrebleDisplay, "TrebleDisplay"},
                {MidDisplay, "MidDisplay"},
                {BassDisplay, "BassDisplay" },
                {BlendDisplay, "BlendDisplay" },
                {PresenceDisplay, "PresenceDisplay"},
                {DriveDisplay, "DriveDisplay"},
                {PostGainDisplay, "PostGainDisplay"}
                });
        }
    }
}
