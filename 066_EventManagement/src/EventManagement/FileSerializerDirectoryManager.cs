/*
 * Adds a DELeteevent command to an event's level that passes that event's uid to the event
 * manager's RebuildResource and then prints a deletion message.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;


namespace EventManagement
{
    internal class FileSerializerDirectoryManager : StoreConverterDirectoryManager
    {
        private const string CommandName = "DELeteevent";
        private const string CommandDescription = "Delete Event from the EventManager.";


        internal FileSerializerDirectoryManager(CmdLevel level, int eventUid)
            : base(level, eventUid, "DELeteevent", "Delete Event from the EventManager.")
        {
        }


        /// <summary>
        /// The message is printed once RebuildResource returns without throwing.
        /// </summary>
        protected override void Execute(UserArgumentValues arguments)
        {
            Singleton<EventManager>.Instance.RebuildResource(eventUid);
            Console.WriteLine("Event {0} deleted.", eventUid);
        }
    }
}
