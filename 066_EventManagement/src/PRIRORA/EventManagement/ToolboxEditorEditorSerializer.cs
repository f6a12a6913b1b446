/*
 * Provides the "RENameevent" command with a mandatory Name argument. The handler reads the name,
 * passes it with the bound event id to EventManager.CopyServer and reports the rename.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;

namespace PRIRORA.EventManagement
{
    class ToolboxEditorEditorSerializer : QueueSetEditorSerializer
    {
        private const String CommandName = "RENameevent";
        private const String CommandHelp = "Rename Event in the EventManager.";
        private const String NameArgument = "Name";
        private const String NameArgumentHelp = "Name of new Event";

        internal ToolboxEditorEditorSerializer(CmdLevel level, int uniqueId)
            : base(level, uniqueId, CommandName, CommandHelp, new MandatoryArgument(NameArgument, NameArgumentHelp)) { }

        protected override void ViewServer(UserArgumentValues args)
        {
            String newName;
            // The lookup uses the same NameArgument constant that declares the argument, so the
            // two names stay identical.
            args.GetValueForArgument(NameArgument, out newName);
            EventManager.Instance.CopyServer(this.parentUri, newName);
            // The printed name is the value read above, not one read back from the manager.
            Console.WriteLine("Event {0} renamed to \"{1}\".", this.parentUri, newName);
        }
    }
}
