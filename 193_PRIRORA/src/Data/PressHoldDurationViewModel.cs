/*
 * Pairs a real-valued assigner control for the press hold duration with the string that displays
 * it. Both are created in the constructor and built in LoadInScope under the names
 * "PressHoldDuration" and "PressHoldDurationText".
 */
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.FrontPanel.Data
{
    public sealed class PressHoldDurationViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public PressHoldDurationViewModel()
        {
            this.AddChildren(
                RealValue = new RealAssignerControlViewModel(),
                DisplayString = new ValueDisplayStringViewModel());
        }

        public RealAssignerControlViewModel RealValue { get; private set; }
        public ValueDisplayStringViewModel DisplayString { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // The two names differ, so the number and its text bind to separate controls in the
            // scope.
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { this.RealValue, "PressHoldDuration" },
                { this.DisplayString, "PressHoldDurationText" }
            });
        }
    }
}
