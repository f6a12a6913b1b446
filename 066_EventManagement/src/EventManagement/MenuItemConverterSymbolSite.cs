/*
 * Registers a no-argument command that passes activeSession to
 * EventManager.Instance.FormatTextFile and then prints that the event was selected.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.EventManagement;

namespace EventManagement
{
    class MenuItemConverterSymbolSite : ReferenceAttributeSymbolSite
    {
        private const string CommandName = "SELecteevent";
        private const string CommandHelp = "Select Event in the EventManager.";

        internal MenuItemConverterSymbolSite(CmdLevel level, int uniqueId)
            : base(level, uniqueId, CommandName, CommandHelp)
        {
            // NOP
        }

        protected override void ChangeCommand(UserArgumentValues arguments)
        {
            EventManager.Instance.FormatTextFile(activeSession);
            // The message is printed whatever the call did, since no result of FormatTextFile is
            // checked.
            Console.WriteLine("Event {0} selected.", activeSession);
        }
    }
}
