using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.NetworkTypes.DirectData
{
    /// <summary>
    /// Provides an isolated interface to the relevant project methods on the client side.
    /// </summary>
    public interface IProjectClient
    {
        /// <summary>
        /// Indicates whether or not the project client's command mode is free for another save or load operation.
        /// </summary>
        bool ReadyForLoadOrSave { get; }

        /// <summary>
        /// Raised on a change of client state. The handler gets no payload, so it must query the
        /// client for details.
        /// </summary>
        event EventHandler StateChanged;

        event EventHandler<CommandModeChangedEventArgs> CommandModeChanged;

        void AddProjectItem(IProjectItem projectItem);

        void RequestAddIndexedProjectItem(IProjectItem indexedItem);

        void RequestRemoveIndexedProjectItem(IProjectItem indexedItem);

        IEnumerable<string> GetPermanentProjectItemsNames();

        IEnumerable<ProjectItemStatusData> GetAllProjectItemsStatus(bool mergeRequests);

        bool GetUnsavedStatus(string projectItemName);

        void ClearUnsavedStatusFlag(string projectItemName);

        /// <summary>
        /// Returns the item's data as bytes. saveMode selects how the save data is populated.
        /// </summary>
        byte[] SaveProjectItem(string projectItemName, SaveRequestDataMode saveMode);

        void LoadProjectItem(string projectItemName, byte[] dataBytes);

        /// <summary>
        /// Checks the bytes against the item's expected data version before LoadProjectItem is
        /// called.
        /// </summary>
        void CheckProjectItemDataVersion(string projectItemName, byte[] dataBytes);

        /// <summary>
        /// Blocks until a load started by LoadProjectItem has finished for the named item.
        /// </summary>
        void WaitForLoadCompletion(string projectItemName);

        void ClearProjectItem(string projectItemName);

        void NotifyCommandModeChange(CommandMode newMode);
    }
}
