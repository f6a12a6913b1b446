/*
 * Adds a SELecteevent command to an event's level that passes the event uid to the event manager's
 * DisableWindow and prints that the event was selected.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;


namespace EventManagement
{
    internal class ViewListDirectoryManager : StoreConverterDirectoryManager
    {
        private const string CommandName = "SELecteevent";
        private const string CommandDescription = "Select Event in the EventManager.";


        internal ViewListDirectoryManager(CmdLevel level, int eventUid)
            : base(level, eventUid, "SELecteevent", "Select Event in the EventManager.")
        {
        }


        protected override void Execute(UserArgumentValues arguments)
        {
            // The uid comes from construction, not from the arguments.
            Singleton<PRIRORA.EventManagement.EventManager>.Instance.DisableWindow(eventUid);

            Console.WriteLine("Event {0} selected.", eventUid);
        }
    }
}
