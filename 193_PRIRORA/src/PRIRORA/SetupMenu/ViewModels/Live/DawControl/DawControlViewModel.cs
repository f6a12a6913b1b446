using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace PRIRORA.SetupMenu.ViewModels.Live.DawControl
{
    /// <summary>
    /// View model to be displayed on the Daw Control page
    /// </summary>
    public class DawControlViewModel
        : ContainerViewModel
        , ILoadsInAssignerScope
    {
        private ProtocolAndIpMidiPortsSetupViewModel dawSetup;

        /// <summary>
        /// Constructor
        /// </summary>
        public DawControlViewModel()
        {
            // Setup pipe child view models as we need to subscribe to when an item is selected
            AddChildren(DawSetup = new ProtocolAndIpMidiPortsSetupViewModel());
        }

        /// <summary>
        /// Protocol and Dante and IP MIDI port view control
        /// </summary>
        public ProtocolAndIpMidiPortsSetupViewModel DawSetup
        {
            get => dawSetup;
            set => dawSetup = value;
        }

        /// <summary>
        /// Load this UI piece in scope
        /// </summary>
        /// <param name="assignerScope">The scope to load items in</param>
        public void LoadInScope(AssignerScope assignerScope)
        {
            // Children load under a scope extended with "Daw.". The extended scope is disposed
            // once loading finishes.
            using (var scope = assignerScope.Extend("Daw."))
                LoadAllScopedChildren(scope);
        }
    }
}
