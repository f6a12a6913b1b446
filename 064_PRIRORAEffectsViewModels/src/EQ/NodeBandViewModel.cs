/*
 * Extends a band with an active-node LED switch and a command that raises Chosen. The switch is
 * registered after the base band's controls, using the same band-number suffix.
 */
using System.Windows.Input;
using AttachedCommandBehavior;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.EQ
{
    public class NodeBandViewModel : BandViewModel
    {
        readonly LedSwitchAssignerControlViewModel _nodeIsActive;

        public NodeBandViewModel(int number) : base(number)
        {
            AddChildren(_nodeIsActive = new LedSwitchAssignerControlViewModel());
            // Runs after the switch is added, so the command exists before any view can bind to
            // it.
            CreateCommands();
        }

        /// <summary>
        /// Creates band 1.
        /// </summary>
        public NodeBandViewModel()
            : this(1)
        {

        }

        public ICommand OnChosenCommand { get; private set; }

        private void CreateCommands()
        {
            OnChosenCommand = new SimpleCommand
            {
                ExecuteDelegate = ExecuteOnChosen,
            };
        }

        #region Model Properties
        public LedSwitchAssignerControlViewModel NodeIsActive => _nodeIsActive;
        #endregion // Model Properties

        public override void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);
            // For band 5 this registers the switch as "BandIsNode5".
            NodeIsActive.BuildAssignerControl(assignerScope, BuildAssignerControlNameSuffix("BandIsNode"));
        }

        /// <summary>
        /// Ignores the command parameter.
        /// </summary>
        void ExecuteOnChosen(object parameter)
        {
            OnChosen();
        }
    }
}
