#region Using Directives

using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.NetworkTypes.InputActionLib;

#endregion

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// This NetworkInputPortControl hosts event input actions; it has no
    /// routable signal destination.
    /// </summary>
    internal class NetworkInputPortControl : InputActionHost
    {
        #region Constructor

        /// <summary>
        /// Constructor for the NetworkInputPortControl class.
        /// </summary>
        public NetworkInputPortControl(
            InputAction.FireHandler issueInputActionHandler)
            : base(issueInputActionHandler)
        {
        }
        #endregion Constructor

        #region Properties

        /// <summary>
        /// There is no routed signal destination, so ConnectDatabase is null.
        /// </summary>
        public override bool IsRoutable { get { return false; } }

        public override bool ProcessesSettings(InputActionEventArgs actionSettings)
        {
            // Only event input settings are accepted.
            return actionSettings is EventInputActionEventArgs;
        }

        internal override PRIRORA.RoutingEngine.IO.ITriggerSignalDest ConnectDatabase
        {
            get { return null; }
        }

        #endregion Properties
    }
}
