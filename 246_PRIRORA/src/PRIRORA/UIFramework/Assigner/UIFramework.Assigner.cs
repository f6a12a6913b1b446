using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// Each method only builds an action event and hands it to EventAssignerControl.
    /// </summary>
    public class ActivePathListAssignerControlViewModel : PathListAssignerControlViewModel
    {
        public ActivePathListAssignerControlViewModel() : base() { }

        public void SetPaths(IEnumerable<PathListValueEventArgs.PathId> pathIds)
        {
            // SetPaths replaces the selection with pathIds, while AddPaths and RemovePaths send only
            // the change relative to the current list.
            ActionPathListValueEventArgs args = new ActionPathListValueEventArgs(ActionPathListValueEventArgs.ValueAction.Replace, new List<PathListValueEventArgs.PathId>(pathIds));
            EventAssignerControl.Send(args);
        }

        public void ClearPaths()
        {
            // Clearing is sent as a Replace action with an empty list rather than a dedicated clear
            // action, so the receiver treats it like any other replacement of the whole selection.
            ActionPathListValueEventArgs args = new ActionPathListValueEventArgs(ActionPathListValueEventArgs.ValueAction.Replace, new List<PathListValueEventArgs.PathId>());
            EventAssignerControl.Send(args);
        }

        public void AddPaths(IEnumerable<PathListValueEventArgs.PathId> pathIds)
        {
            ActionPathListValueEventArgs args = new ActionPathListValueEventArgs(ActionPathListValueEventArgs.ValueAction.Add, new List<PathListValueEventArgs.PathId>(pathIds));
            EventAssignerControl.Send(args);
        }

        public void RemovePaths(IEnumerable<PathListValueEventArgs.PathId> pathIds)
        {
            ActionPathListValueEventArgs args = new ActionPathListValueEventArgs(ActionPathListValueEventArgs.ValueAction.Remove, new List<PathListValueEventArgs.PathId>(pathIds));
            EventAssignerControl.Send(args);
        }
    }
}
