/*
 * Provides the "NEWeventSource" command: it calls EventManager.FindToolbar with the bound event id
 * and prints the returned source's unique id.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;

namespace PRIRORA.EventManagement
{
    class PluginInvokerEditorSerializer : QueueSetEditorSerializer
    {
        private const String CommandName = "NEWeventSource";
        private const String CommandHelp = "Create New Source for the Event.";

        internal PluginInvokerEditorSerializer(CmdLevel level, int uniqueId)
            : base(level, uniqueId, CommandName, CommandHelp) { }

        protected override void ViewServer(UserArgumentValues args)
        {
            // The result is used directly; its UniqueId is read without a null check.
            EventSource created = EventManager.Instance.FindToolbar(this.parentUri);
            Console.WriteLine("Event Source {0} created.", created.UniqueId);
        }
    }
}
