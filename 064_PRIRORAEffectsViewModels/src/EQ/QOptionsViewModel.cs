/*
 * Holds two LED switch view models, one for constant Q and one for proportional Q, and registers
 * both as children of the container. Loading into an assigner scope builds both switches' controls
 * in a single call, each under its own string key.
 */
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.Effects.ViewModels.EQ
{
	public sealed class QOptionsViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
        public QOptionsViewModel()
		{
            // Each field is assigned inside the array initializer, so the registered children are
            // the same instances the properties expose.
            base.AddChildren(new LedSwitchAssignerControlViewModel[]
			{
                proportionalQSwitch = new LedSwitchAssignerControlViewModel(),
                constantQSwitch = new LedSwitchAssignerControlViewModel()
			});
		}

        private readonly LedSwitchAssignerControlViewModel constantQSwitch;

        private readonly LedSwitchAssignerControlViewModel proportionalQSwitch;

        public LedSwitchAssignerControlViewModel ConstantQSwitch
		{
			get
			{
                return this.constantQSwitch;
			}
		}

		public LedSwitchAssignerControlViewModel ProportionalQSwitch
		{
			get
			{
				return this.proportionalQSwitch;
			}
		}

		public void LoadInScope(AssignerScope assignerScope)
		{
            // Maps each switch to its key, "ConstButton" or "PropButton", so the scope can build
            // both controls from one dictionary.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { this.ConstantQSwitch, "ConstButton" },
                { this.ProportionalQSwitch, "PropButton" }
            });
		}
	}
}
