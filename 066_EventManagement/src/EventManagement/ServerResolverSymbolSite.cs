/*
 * Registers a no-argument command that calls EventManager.Instance.FreeOptions with the
 * activeSession event and prints the UniqueId of the EventSource it returns.
 */
using System;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    using PRIRORA.CmdInterp;
    using PRIRORA.EventManagement;

    class ServerResolverSymbolSite : ReferenceAttributeSymbolSite
    {
        private const string CommandName = "NEWeventSource";
        private const string CommandHelp = "Create New Source for the Event.";

        internal ServerResolverSymbolSite(CmdLevel level, int uniqueId)
            : base(level, uniqueId, CommandName, CommandHelp)
        {
        }

        protected override void ChangeCommand(UserArgumentValues arguments)
        {
            EventSource newSource = EventManager.Instance.FreeOptions(activeSession);
            // The returned source is dereferenced directly, so this line relies on FreeOptions
            // returning a non-null source.
            Console.WriteLine("Event Source {0} created.", newSource.UniqueId);
        }
    }
}
