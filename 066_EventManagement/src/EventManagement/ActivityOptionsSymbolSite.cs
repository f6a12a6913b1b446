/*
 * Defines a command that takes one mandatory Name argument. It passes that name, together with the
 * base class's activeSession, to EventManager.Instance.CleanXmlFile, then prints a confirmation
 * naming the session and the new name.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.EventManagement;

namespace EventManagement
{
    class ActivityOptionsSymbolSite : ReferenceAttributeSymbolSite
    {
        private const string CommandName = "RENameevent";
        private const string CommandHelp = "Rename Event in the EventManager.";
        private const string NameArgument = "Name";         //parameter name
        private const string NameArgumentHelp = "Name of new Event";  //Help information given to user

        internal ActivityOptionsSymbolSite(CmdLevel level, int uniqueId)
            : base(level, uniqueId, CommandName, CommandHelp, new Argument[] {
                new MandatoryArgument(NameArgument, NameArgumentHelp) })
        {
            // NOP
        }

        protected override void ChangeCommand(UserArgumentValues arguments)
        {
            string newName;
            // The value is read back by the same NameArgument key the constructor registered, so
            // the two must stay in step.
            arguments.GetValueForArgument(NameArgument, out newName);

            EventManager.Instance.CleanXmlFile(activeSession, newName);
            Console.WriteLine("Event {0} renamed to \"{1}\".", activeSession, newName);
        }
    }
}
