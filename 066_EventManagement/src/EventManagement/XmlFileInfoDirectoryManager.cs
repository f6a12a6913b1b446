/*
 * Adds a RENameevent command with a mandatory Name argument to an event's level. It reads the
 * name, passes the uid and the name to the event manager's EnablePage, and prints the result.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;


namespace EventManagement
{
    internal class XmlFileInfoDirectoryManager : StoreConverterDirectoryManager
    {
        private const string CommandName = "RENameevent";
        private const string CommandDescription = "Rename Event in the EventManager.";
        /// <summary>
        /// This key both declares the argument and reads its value in Execute, so the two uses stay
        /// tied together.
        /// </summary>
        private const string NameArgument = "Name";
        private const string NameArgumentDescription = "Name of new Event";


        internal XmlFileInfoDirectoryManager(CmdLevel level, int eventUid)
            : base(level, eventUid, "RENameevent", "Rename Event in the EventManager.", new MandatoryArgument(NameArgument, NameArgumentDescription))
        {
        }


        protected override void Execute(UserArgumentValues arguments)
        {
            // For example, renaming event 5 to Main prints: Event 5 renamed to "Main".
            arguments.GetValueForArgument(NameArgument, out string name);

            Singleton<PRIRORA.EventManagement.EventManager>.Instance.EnablePage(eventUid, name);

            Console.WriteLine("Event {0} renamed to \"{1}\".", eventUid, name);
        }
    }
}
