namespace Prirora.TreesPath.TreesPath.Project.BinaryWork.Work.LoadClients
{
    using System;

    using Prirora.TreesPath.TreesPath.Project.Server.Network.Types;

    /// <summary>
    /// Defines the <see cref="DatabaseStackRegistryTree" />
    /// </summary>
    public class DatabaseStackRegistryTree : EventArgs
    {
        /// <summary>
        /// Gets or sets the CurrentSaveStatus
        /// </summary>
        public SaveStatus CurrentSaveStatus { get; set; }
    }
}
