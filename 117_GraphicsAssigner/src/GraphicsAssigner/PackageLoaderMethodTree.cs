#region Using directives

using System.Collections.Generic;

using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;

#endregion

namespace GraphicsAssigner
{
    /// <summary>
    /// Interface ISelectSwitchManagerHelper.
    /// </summary>
    /// <remarks>This interface defines the various methods that a "select switch manager user" needs to implement.</remarks>
    internal interface PackageLoaderMethodTree
    {
        /// <summary>
        /// Gets the select switch manager that this helper object uses.
        /// </summary>
        /// <value>The select switch manager manager.</value>
        SelectSwitchManager Manager { get; }

        /// <summary>
        /// Gets a list of known TableSwitch objects.
        /// </summary>
        /// <value>The list of TableSwitchs.</value>
        List<ProjectOptionsMethodTree> Switches { get; }

        /// <summary>
        /// Gets the disconnect bitmap.
        /// </summary>
        /// <value>The disconnect bitmap.</value>
        int DisconnectBitmap { get; }

        /// <summary>
        /// Gets a list of regular and regularities representing the currently selected functions for this object.
        /// </summary>
        /// <returns>List&lt;RegularAndRegularity&gt;.</returns>
        List<RegularAndRegularity> AllocateBookmark();
    }
}
