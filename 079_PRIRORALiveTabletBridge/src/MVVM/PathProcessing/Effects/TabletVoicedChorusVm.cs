/*
 * Extends the voiced chorus view model with four label displays for the tablet, which LoadInScope
 * binds after the base controls.
 */
using PRIRORA.ViewModel.Effects.Modulation;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    public class TabletVoicedChorusVm : VoicedChorusViewModel, ILoadsInAssignerScope
    {
        public LabelDisplayViewModel MixDisplay { get; private set; }
        public LabelDisplayViewModel ModRateDisplay { get; private set; }
        public LabelDisplayViewModel ModDepthDisplay { get; private set; }
		public LabelDisplayViewModel WidthDisplay { get; private set; }


		/// <summary>
		/// The base takes the rack type only; the tablet adds its label displays.
		/// </summary>
		public TabletVoicedChorusVm(EffectsRackType type) : base(type)
        {
            MixDisplay = new LabelDisplayViewModel();
            ModRateDisplay = new LabelDisplayViewModel();
            ModDepthDisplay = new LabelDisplayViewModel();
			WidthDisplay = new LabelDisplayViewModel();
		}

        /// <summary>
        /// This hides the base LoadInScope instead of overriding it, so a call through a
        /// VoicedChorusViewModel reference binds only the base controls. Calls through this type,
        /// or through ILoadsInAssignerScope, which this class lists, also bind the labels. The keys
        /// use nameof, so the scope's control names must equal the property names.
        /// </summary>
        public new void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {MixDisplay, nameof(MixDisplay) },
                {ModRateDisplay, nameof(ModRateDisplay) },
                {ModDepthDisplay, nameof(ModDepthDisplay) },
				{WidthDisplay,nameof(WidthDisplay) }
            });
        }
    }

}
