/*
 * Adds a NEWeventSource command to an event's level that obtains an event source for that event
 * from the event manager's DeleteRegistry and prints the source's unique id.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;


namespace EventManagement
{
    internal class PathSettingsDirectoryManager : StoreConverterDirectoryManager
    {
        private const string CommandName = "NEWeventSource";
        private const string CommandDescription = "Create New Source for the Event.";


        internal PathSettingsDirectoryManager(CmdLevel level, int eventUid)
            : base(level, eventUid, "NEWeventSource", "Create New Source for the Event.")
        {
        }


        /// <summary>
        /// The event uid is fixed when the command is registered, so each event level needs its own
        /// instance.
        /// </summary>
        protected override void Execute(UserArgumentValues arguments)
        {
            PRIRORA.EventManagement.EventSource source = Singleton<PRIRORA.EventManagement.EventManager>.Instance.DeleteRegistry(eventUid);

            Console.WriteLine("Event Source {0} created.", source.UniqueId);
        }
    }
}
