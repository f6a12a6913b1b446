using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A set of NumSwitches LED switches shown together (as one button with a choice of switches),
    /// which it makes itself and builds under one name, the switch's number (1 on) being its
    /// control's index.
    /// </summary>
    public class AutoIndexedMultiSwitchViewModel : ContainerViewModel, IHasLedSwitchViewModels, ILoadsInAssignerScope
    {
        private int numSwitches;

        public AutoIndexedMultiSwitchViewModel()
        {
            Switches = new List<LedSwitchAssignerControlViewModel>().AsReadOnly();
        }

        /// <summary>
        /// Setting it makes that many new switches (set it before LoadInScope).
        /// </summary>
        public int NumSwitches
        {
            get { return numSwitches; }
            set
            {
                numSwitches = value;
                var switches = Enumerable.Range(0, value).Select(_ => new LedSwitchAssignerControlViewModel()).ToList();
                AddChildren(switches.ToArray());
                Switches = switches.AsReadOnly();
                OnPropertyChanged(nameof(Switches));
            }
        }

        public IEnumerable<LedSwitchAssignerControlViewModel> Switches { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            int index = 1;
            foreach (var ledSwitch in Switches)
            {
                new AssignerScope(assignerScope) { Index = index++ }.BuildAssignerControl(ledSwitch, "Switch");
            }
        }
    }
}
