/*
 * Supplies the NEWevent command, which asks the event manager to create an event through CopyDisk
 * and prints the uid it returns.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;


namespace EventManagement
{
    internal class PluginListDirectoryManager
    {
        private const string CommandName = "NEWevent";
        private const string CommandDescription = "Create New Event in the EventManager.";


        public PluginListDirectoryManager()
        {
        }


        internal CmdBase CreateCommand()
            => new Cmd(CommandName, CommandDescription, CreateEvent);


        /// <summary>
        /// The arguments are ignored, because the command declares none.
        /// </summary>
        private void CreateEvent(UserArgumentValues arguments)
        {
            int uid = Singleton<PRIRORA.EventManagement.EventManager>.Instance.CopyDisk();
            Console.WriteLine("Event {0} created.", uid);
        }
    }
}
