/*
 * Groups the controls of one filter band, a select switch, a frequency value and a reset switch,
 * as children made at construction. When LoadInScope receives a scope, the three are built as
 * assigner controls named "Select", "Frequency" and "Reset" within it.
 */
using System.Collections.Generic;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.SmallScreen.Shared.Data
{
    public class FilterBandVm : ContainerViewModel, ILoadsInAssignerScope
    {
        public FilterBandVm()
        {
            AddChildren(
                Select = new LedSwitchAssignerControlViewModel(),
                Frequency = new RealAssignerControlViewModel(),
                Reset = new LedSwitchAssignerControlViewModel()
            );
        }

        public LedSwitchAssignerControlViewModel Select { get; private set; }

        public RealAssignerControlViewModel Frequency { get; private set; }

        public LedSwitchAssignerControlViewModel Reset { get; private set; }

        /// <summary>
        /// The names are relative to the given scope, so the caller's extension of that scope
        /// decides which band these controls address.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { Select, "Select" },
                { Frequency, "Frequency" },
                { Reset, "Reset" }
            });
        }
    }
}
