using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;

namespace GraphicsAssigner
{
    /// <summary>
    /// A interface containing everything needed to interact with sketch builders.
    /// </summary>
    interface StubSiteOutlineAttribute
    {
        /// <summary>
        /// Returns the functions to be removed.
        /// </summary>
        List<RegularAndRegularity> RegisterTreeNode();

        /// <summary>
        /// Returns the value of the controller.
        /// </summary>
        int OpenCondition { get; }

        /// <summary>
        /// The switches that this is changing.
        /// </summary>
        List<DirectoryTableOutlineAttribute> Switches { get; }

        /// <summary>
        /// The select switch manager that decides what workflow to take.
        /// </summary>

        SelectSwitchManager Manager { get; }
    }
}
