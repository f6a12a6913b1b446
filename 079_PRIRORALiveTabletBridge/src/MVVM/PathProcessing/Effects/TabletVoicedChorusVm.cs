using PRIRORA.Effects.ViewModels.Modulation;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
    /// <summary>
    /// Tablet view of the chorus, adding text displays for mix, rate, depth and width.
    /// </summary>
    public class TabletVoicedChorusVm : VoicedChorusViewModel
    {
        public LabelDisplayViewModel MixDisplay { get; private set; }
        public LabelDisplayViewModel ModRateDisplay { get; private set; }
        public LabelDisplayViewModel ModDepthDisplay { get; private set; }
		public LabelDisplayViewModel WidthDisplay { get; private set; }


		/// <summary>
		/// The base is given false for its second argument.
		/// </summary>
		public TabletVoicedChorusVm(EffectsRackType type) : base(type, false)
        {
            MixDisplay = new LabelDisplayViewModel();
            ModRateDisplay = new LabelDisplayViewModel();
            ModDepthDisplay = new LabelDisplayViewModel();
			WidthDisplay = new LabelDisplayViewModel();
		}

        public override void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);
            // The keys use nameof, so a property rename also changes the console name that is
            // bound and breaks the binding.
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
