/*
 * Supplies the "ListSources" command: it hands the base lister the source collection of the event
 * bound to this command.
 */
using System;
using System.Collections.Generic;

using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;

namespace PRIRORA.EventManagement
{
    class DatabaseStackEditorSerializer : DomainResolverEditorSerializer<EventSource, PRIRORA.NetworkTypes.Events.EventSourceType>
    {
        private const String CommandName = "ListSources";
        private const String CommandHelp = "List Event Sources in the Event.";

        public DatabaseStackEditorSerializer(CmdLevel level, int uniqueId)
            : base(CommandName, CommandHelp, level, uniqueId) { }

        protected override BuilderProviderEditorSerializer<PRIRORA.NetworkTypes.Events.EventSourceType, EventSource> ConnectDatabase
        {
			get
			{
                // The event is looked up again on every run. A missing id yields null, which the
                // base reports as an error instead of printing a table.
                Event found = EventManager.Instance.FindEventByUniqueId(parentUri);
                return found?.SourceManager;
			}
        }
    }

}
