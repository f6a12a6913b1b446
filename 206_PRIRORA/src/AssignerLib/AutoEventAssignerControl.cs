using System.Threading;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AssignerLib
{
    // Property with all events when assigner is controlling the value
    public class AutoEventAssignerControl : EventAssignerControl
    {
        /// <summary>
        /// Shared by all instances and incremented atomically, so auto controls built on different
        /// threads still get distinct regular numbers starting at 1.
        /// </summary>
        private static int s_AutoID;
        /// <summary>
        /// Used both as the default name and in place of an empty name for AutoControl regularity.
        /// </summary>
        private const string c_AutomaticControlName = "Automatic";

        #region Construction
        /// <summary>
        /// Constructor for a command/display item.
        /// </summary>
        /// <param name="name">a name for debugging assistance, and also can be a linking key with AssignerSurface's ConnectedControlText</param>
        /// <param name="regularity">what type of control is this - features over configuration? overrides?  any AssignerRegularity is valid.</param>
        /// <param name="regular">overrides configuration control in configuration2 or emulation mode - which Configuration2.Controls should be used</param>
        /// <param name="index">some types of control might have more than one instance</param>
        public AutoEventAssignerControl(string name = c_AutomaticControlName, AssignerRegularity regularity = AssignerRegularity.AutoControl, int regular = 0, int index = 0)
            : base ((regularity == AssignerRegularity.AutoControl && name == "") ? c_AutomaticControlName : name,
                    regularity,
                    (regularity == AssignerRegularity.AutoControl) ? Interlocked.Increment(ref s_AutoID) : regular, index)
        {
        }
        #endregion
    }
}
