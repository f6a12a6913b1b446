using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A set of LED switches that one view shows together (as one button with a choice of
    /// switches); the switches stay children of the view model that made them.
    /// </summary>
    public class MultiSwitchViewModel : ViewModel, IHasLedSwitchViewModels
    {
        public MultiSwitchViewModel(IEnumerable<LedSwitchAssignerControlViewModel> switches)
        {
            Switches = switches.ToList().AsReadOnly();
        }

        public IEnumerable<LedSwitchAssignerControlViewModel> Switches { get; private set; }
    }
}
