/*
 * Concrete list command for event sources: it looks up the event whose unique id is activeSession
 * and hands that event's sources to the generic base for tabulation.
 */
using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using System.Collections.Generic;

namespace EventManagement
{
    class FileLoaderSymbolSite : AddinSettingsSymbolSite<EventSource, PRIRORA.NetworkTypes.Events.EventSourceType>
    {
        private const string CommandName = "ListSources";
        private const string CommandHelp = "List Event Sources in the Event.";

        public FileLoaderSymbolSite(CmdLevel level, int uniqueId)
            :base(CommandName, CommandHelp, level, uniqueId)
        {
        }

        protected override List<EventSource> UncheckAssembly
        {
            get
            {
                Event selectedEvent = EventManager.Instance.FindEventByUniqueId(activeSession);
                // An unknown id yields null, which the base reports as an error rather than as an
                // empty table.
                return selectedEvent == null ? null : selectedEvent.GetEventSourcesCopy();
            }
        }
    }
}
