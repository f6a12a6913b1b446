/*
 * Supplies the "ListDests" command: it hands the base lister the destination collection of the
 * event bound to this command.
 */
using System;
using System.Collections.Generic;

using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;

namespace PRIRORA.EventManagement
{
    class MenuItemAttributeEditorSerializer : DomainResolverEditorSerializer<EventDestination, PRIRORA.NetworkTypes.Events.EventDestinationType>
    {
        private const String CommandName = "ListDests";
        private const String CommandHelp = "List Event Destinations in the Event.";

        public MenuItemAttributeEditorSerializer(CmdLevel level, int uniqueId)
            : base(CommandName, CommandHelp, level, uniqueId) { }

        protected override BuilderProviderEditorSerializer<PRIRORA.NetworkTypes.Events.EventDestinationType, EventDestination> ConnectDatabase
        {
			get
			{
				// Looked up fresh on every run. An unknown id gives null, which the base reports
				// as an error.
				Event found = EventManager.Instance.FindEventByUniqueId(parentUri);
				return found?.DestinationManager;
			}
        }
    }
}
