/*
 * Provides the "DELeteevent" command: it passes the bound event id to EventManager.UpdateDomain
 * and prints that the event was deleted.
 */
using System;
using System.Linq;

using PRIRORA.CmdInterp;

namespace PRIRORA.EventManagement
{
    class XmlFileAttributeEditorSerializer : QueueSetEditorSerializer
    {
        private const String CommandName = "DELeteevent";
        private const String CommandHelp = "Delete Event from the EventManager.";

        internal XmlFileAttributeEditorSerializer(CmdLevel level, int uniqueId) 
			: base(level, uniqueId, CommandName, CommandHelp) { }

        protected override void ViewServer(UserArgumentValues args)
        {
            // The arguments are ignored. The message prints only after this call returns.
            EventManager.Instance.UpdateDomain(this.parentUri);
            Console.WriteLine("Event {0} deleted.", this.parentUri);
        }
    }
}
