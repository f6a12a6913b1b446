/*
 * Builds the top command level with commands to list and create events plus a Refresh command.
 * Refresh first removes the per-event levels it added last time. It then adds one level for each
 * event manager uid that maps to an index and records those levels for the next refresh.
 */
using System.Collections.Generic;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;


namespace EventManagement
{
    internal class IconTableDirectoryManager : CmdLevel
    {
        public const string namesMap = "Refresh";

        /// <summary>
        /// Holds only the levels that Refresh added, so the fixed commands survive a refresh.
        /// </summary>
        private List<CmdLevel> eventLevels = new List<CmdLevel>();


        internal IconTableDirectoryManager(string name, string description)
            : base(name, description)
        {
            AddCmd(new PathOptionsDirectoryManager().CreateCommand());
            AddCmd(new PluginListDirectoryManager().CreateCommand());
            AddCmd(new Cmd(namesMap, "Refresh commands at this level", Refresh));
        }

        private void Refresh()
        {
            eventLevels.ForEach(RemoveLevel);
            eventLevels.Clear();
            foreach (int uid in Singleton<PRIRORA.EventManagement.EventManager>.Instance.BatchBuildContext)
            {
                int? index = Singleton<PRIRORA.EventManagement.EventManager>.Instance.OpenToolbox(uid);
                // Uids with no index are skipped and get no level.
                if (index.HasValue)
                {
                    MenuOptionsDirectoryManager level = new MenuOptionsDirectoryManager(index.Value, uid);

                    AddCmd(level);
                    eventLevels.Add(level);
                }
            }
        }

        private void RemoveLevel(CmdLevel level)
            => RemoveCmd(level);
    }
}
