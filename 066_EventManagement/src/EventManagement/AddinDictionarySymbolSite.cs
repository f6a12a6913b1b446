/*
 * Builds a standalone command whose handler calls EventManager.Instance.EditForm and prints the
 * integer it returns as the created event's id.
 */
using System;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;

namespace EventManagement
{
    class AddinDictionarySymbolSite
    {
        private const string CommandName = "NEWevent";
        private const string CommandHelp = "Create New Event in the EventManager.";

        internal CmdBase ChangeMemory()
        {
            // CreateEvent is bound as the handler, and no arguments are declared for this command.
            return new Cmd(CommandName, CommandHelp, CreateEvent);
        }

        private void CreateEvent(UserArgumentValues arguments)
        {
            int selectedId = EventManager.Instance.EditForm();
            Console.WriteLine("Event {0} created.", selectedId);
        }

    }
}
