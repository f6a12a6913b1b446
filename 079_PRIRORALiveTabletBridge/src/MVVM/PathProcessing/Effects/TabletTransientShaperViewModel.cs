/*
 * Groups the tablet transient shaper's controls. The constructor creates each child and registers
 * it with AddChildren, and LoadInScope binds the children to the scope's named controls.
 */
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects
{
	public class TabletTransientShaperViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
		public DisplayStringAndRealValueViewModel InputGain { get; private set; }
		public DisplayStringAndRealValueViewModel OutputGain { get; private set; }
		public DisplayStringAndRealValueViewModel Amount { get; private set; }

		public RealAssignerControlViewModel Speed { get; private set; }
		public LedSwitchAssignerControlViewModel Invert { get; private set; }
		public LedSwitchAssignerControlViewModel Audition { get; private set; }

		public LabelDisplayViewModel SpeedAmount { get; private set; }

        public TabletTransientShaperViewModel()
        {
			AddChildren(InputGain = new DisplayStringAndRealValueViewModel(),
						OutputGain = new DisplayStringAndRealValueViewModel(),
						Amount = new DisplayStringAndRealValueViewModel(),
						Speed = new RealAssignerControlViewModel(),
                        Invert = new LedSwitchAssignerControlViewModel(),
						Audition = new LedSwitchAssignerControlViewModel(),
						SpeedAmount = new LabelDisplayViewModel());
        }

		public void LoadInScope(AssignerScope assignerScope)
        {
			// Each gain-style view model binds a value control and its display label by two names,
			// such as "Gain" with "GainDisplay".
			InputGain.LoadInScope(assignerScope, "Gain", "GainDisplay");
			OutputGain.LoadInScope(assignerScope, "OutGain", "OutGainDisplay");
			Amount.LoadInScope(assignerScope, "Amount", "AmountDisplay");

			// The remaining controls bind by these string keys, which must match control names in
			// the scope. SpeedAmount is a label bound the same way as the switches.
			assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
			{
				{ Speed, "Speed" },
				{ Invert, "Invert" },
				{ Audition, "Audition" },
				{ SpeedAmount, "SpeedAmount" }
			});
		}
	}
}
