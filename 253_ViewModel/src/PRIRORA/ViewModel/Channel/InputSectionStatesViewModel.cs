using System.Collections.Generic;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Channel
{
    /// <summary>
    /// The states a strip follows for its input section: whether the input view is selected and
    /// whether the input panel button is lit.
    /// </summary>
    public class InputSectionStatesViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public InputSectionStatesViewModel()
        {
            AddChildren(
                InputViewSelected = new LedSwitchAssignerControlViewModel(),
                InputPanelButton = new LedSwitchAssignerControlViewModel());
        }

        public LedSwitchAssignerControlViewModel InputViewSelected { get; private set; }

        public LedSwitchAssignerControlViewModel InputPanelButton { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { InputViewSelected, "LowerContextDisplay.Input.ViewSelected" },
                { InputPanelButton, "Input.Selected" }
            });
        }
    }
}
