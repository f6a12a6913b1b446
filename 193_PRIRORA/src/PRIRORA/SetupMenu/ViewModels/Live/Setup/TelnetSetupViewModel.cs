namespace PRIRORA.SetupMenu.ViewModels.Live.Setup
{
    using System.Collections.Generic;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework.Assigner;

    /// <summary>
    /// A view model to group the controls related to Telnet.
    /// </summary>
    public class TelnetSetupViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TelnetSetupViewModel"/> class.
        /// </summary>
        public TelnetSetupViewModel()
        {
            AddChildren(
                TelnetAccess =
                    new LedSwitchAssignerControlViewModel());
        }

        /// <summary>
        /// Gets the TelnetAccess.
        /// </summary>
        public LedSwitchAssignerControlViewModel TelnetAccess { get; private set; }

        /// <inheritdoc />
        public void LoadInScope(AssignerScope assignerScope)
        {
            // The controls are built in the scope before being assigned to a function, so
            // AssignControlToFunction acts on a built control.
            assignerScope.BuildAssignerControls(
                new Dictionary<IBuildsAssignerControl, string>
                {
                    {
                        TelnetAccess,
                        "TelnetAccess"
                    }
                });

            // The function id uses Slot regularity with Regular and Index both zero, at the
            // control panel location.
            TelnetAccess.AssignControlToFunction(
                new NetworkFunctionId(
                    "TelnetAccess",
                    AssignerRegularity.PerConsole,
                    0,
                    0,
                    AssignerFunctionLocation.FrontPanel));
        }
    }
}
