using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A set of NumSwitches LED switches that one view shows together (as one button with a choice
    /// of switches). The switches share one control name and are told apart by the scope index,
    /// which is given to them in order, from 1.
    /// </summary>
    public class AutoIndexedMultiSwitchViewModel : ContainerViewModel, ILoadsInAssignerScope, IHasLedSwitchViewModels
    {
        private const string SwitchControlName = "Switch";

        private List<LedSwitchAssignerControlViewModel> switches = new List<LedSwitchAssignerControlViewModel>();

        /// <summary>
        /// Setting the number makes that many switches (the ones made before stay, more are added).
        /// </summary>
        public int NumSwitches
        {
            get { return switches.Count; }
            set
            {
                while (switches.Count < value)
                {
                    var ledSwitch = new LedSwitchAssignerControlViewModel();
                    switches.Add(ledSwitch);
                    AddChildren(ledSwitch);
                }
                OnPropertyChanged(nameof(Switches));
            }
        }

        public IEnumerable<LedSwitchAssignerControlViewModel> Switches
        {
            get { return switches.Take(switches.Count); }
        }

        /// <summary>
        /// Builds switch n (from 1) in a copy of the scope whose index is n.
        /// </summary>
        public void LoadInScope(AssignerScope assignerScope)
        {
            for (int i = 0; i < switches.Count; i++)
            {
                new AssignerScope(assignerScope) { Index = i + 1 }.BuildAssignerControl(switches[i], SwitchControlName);
            }
        }
    }
}
