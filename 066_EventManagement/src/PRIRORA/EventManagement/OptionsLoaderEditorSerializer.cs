/*
 * Top command level for the event manager, with ListEvents, NEWevent and Refresh commands. Refresh
 * rebuilds one sub-level per registered event. It first removes the levels added by the previous
 * refresh, then adds a new level for each id that has a display index. Until Refresh runs, no
 * per-event levels exist.
 */
using System;
using System.Collections.Generic;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.EventManagement
{
    class OptionsLoaderEditorSerializer : CmdLevel
    {
        public const String sessionPosition = "Refresh";
        /// <summary>
        /// Only levels added by RefreshEvents are tracked here, so a refresh removes those and
        /// never the three fixed commands.
        /// </summary>
        private List<CmdLevel> eventLevels = new List<CmdLevel>();

        internal OptionsLoaderEditorSerializer(String name, String help)
            : base(name, help)
        {
            this.AddCmd(new IconListEditorSerializer().LoadMenu());
            this.AddCmd(new DeploymentOptionsEditorSerializer().PublishSelection());
            this.AddCmd(new Cmd(sessionPosition, "Refresh commands at this level", this.RefreshEvents));
        }

        private void RefreshEvents()
        {
            // Removal runs before Clear so that every previously added level leaves the level tree
            // before the list forgets it.
            this.eventLevels.ForEach(this.RemoveLevel);
            this.eventLevels.Clear();

            foreach (int uniqueId in EventManager.Instance.RegisterBookmark)
            {
                int? index = EventManager.Instance.PublishTextFile(uniqueId);
                // Ids without a display index get no sub-level.
                if (index.HasValue)
                {
                    // The level is named from the index, for example index 2 gives "E2", while
                    // commands inside it use the unique id.
                    PartitionTableEditorSerializer level = new PartitionTableEditorSerializer(index.Value, uniqueId);
                    this.AddCmd(level);
                    this.eventLevels.Add(level);
                }
            }
        }

        private void RemoveLevel(CmdLevel level)
        {
            this.RemoveCmd(level);
        }
    }
}
