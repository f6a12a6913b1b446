using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Channel
{
    /// <summary>
    /// The three LEDs that show which route point of a strip's routes list is selected: input A,
    /// input B or the output.
    /// </summary>
    public class InputOutputRoutePointSelectionsViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public InputOutputRoutePointSelectionsViewModel()
        {
            AddChildren(new UIFramework.ViewModel[] {
                InputASelected = new LedAssignerControlViewModel(),
                InputBSelected = new LedAssignerControlViewModel(),
                OutputSelected = new LedAssignerControlViewModel()
            });
        }

        public LedAssignerControlViewModel InputASelected { get; private set; }
        public LedAssignerControlViewModel InputBSelected { get; private set; }
        public LedAssignerControlViewModel OutputSelected { get; private set; }

        /// <summary>
        /// The LEDs are built in the caller's scope unchanged, beside the strip's other routes
        /// controls.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { InputASelected, "InputASelected" },
                { InputBSelected, "InputBSelected" },
                { OutputSelected, "OutputSelected" }
            });
        }
    }
}
