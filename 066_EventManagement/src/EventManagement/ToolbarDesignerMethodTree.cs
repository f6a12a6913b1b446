/*
 * Wraps the NEWevent command, which takes no arguments, calls EnableSolution on the EventManager
 * singleton and prints the integer it returns as the id of the new Event.
 */
using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;
using System;

namespace EventManagement
{
    /// <summary>
    /// Method tree for creating a new Event in the EventManager
    /// </summary>
    internal class ToolbarDesignerMethodTree
    {
        private const string Name = "NEWevent";

        private const string Description = "Create New Event in the EventManager.";

        internal CmdBase RebuildServer()
        {
            // The empty array is still passed, so the Cmd is built with the same four-argument
            // form as ListEvents.
            Argument[] arguments = new Argument[]
            {

            };

            return new Cmd(Name, Description, CreateEvent, arguments);
        }

        private void CreateEvent(UserArgumentValues arguments)
        {
            int eventId = Singleton<EventManager>.Instance.EnableSolution();

            Console.WriteLine("Event {0} created.", eventId);
        }
    }
}
