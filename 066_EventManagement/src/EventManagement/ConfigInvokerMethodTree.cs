/*
 * Top command level for Events: it registers the ListEvents, NEWevent and Refresh commands, and
 * Refresh rebuilds one child level per Event. The per-Event levels are tracked in
 * eventCmdCollection, so each refresh first removes the previous set and repeated refreshes do not
 * pile up duplicates.
 */
using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;
using System.Collections.Generic;

namespace EventManagement
{
    /// <summary>
    /// Command level for listing, creating and refreshing Events in the EventManager
    /// </summary>
    internal class ConfigInvokerMethodTree : CmdLevel
    {
        public const string Refresh = "Refresh";

        private List<CmdLevel> eventCmdCollection = new List<CmdLevel>();

        internal ConfigInvokerMethodTree(string name, string description) : base(name, description)
        {
            AddCmd(new TextFileSetMethodTree().SelectDockingPane());

            AddCmd(new ToolbarDesignerMethodTree().RebuildServer());

            AddCmd(new Cmd(Refresh, "Refresh commands at this level", RefreshEventCommands));
        }

        private void RefreshEventCommands()
        {
            eventCmdCollection.ForEach(RemoveEventCommand);
            eventCmdCollection.Clear();

            // Example: ids 3 and 5, where UpdateCondition returns 2 for 3 and null for 5, yield a
            // single level built with routing id 2 and unique id 3.
            foreach (int uniqueId in Singleton<EventManager>.Instance.ReduceMemory)
            {
                int? routingId = Singleton<EventManager>.Instance.UpdateCondition(uniqueId);
                if (routingId != null)
                {
                    var tree = new SelectionServiceMethodTree(routingId.Value, uniqueId);
                    AddCmd(tree);
                    eventCmdCollection.Add(tree);
                }
            }
        }

        private void RemoveEventCommand(CmdLevel cmd)
        {
            RemoveCmd(cmd);
        }
    }
}
