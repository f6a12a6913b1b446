namespace GraphicsAssigner
{
    using System.Collections.Generic;

    using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Interface to allow late binding for <see cref="AspectTreeDirectoryManager"/>.
    /// </summary>
    internal interface ReferenceFactoryDirectoryManager
    {
        /// <summary>
        /// Gets the functions of the switch row's containing switches.
        /// </summary>
        /// <returns>
        /// The select switch functions.
        /// </returns>
        List<RegularAndRegularity> BatchBuildServer();

        /// <summary>
        /// Gets the index of the contained <see cref="AspectTreeDirectoryManager"/>.
        /// </summary>
        int SaveReference { get; }

        /// <summary>
        /// Gets the select switch manager containing the row.
        /// </summary>
        SelectSwitchManager Manager { get; }

        /// <summary>
        /// Gets the row's contained <see cref="AspectTreeDirectoryManager"/>s.
        /// </summary>
        List<AspectTreeDirectoryManager> Switches { get; }
    }
}
