/*
 * Adds an "SELecteevent" command to a level; running it passes the bound event id to
 * EventManager.DisposeMemory and reports it.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;

namespace PRIRORA.EventManagement
{
    class ConditionListEditorSerializer : QueueSetEditorSerializer
    {
        private const String CommandName = "SELecteevent";
        private const String CommandHelp = "Select Event in the EventManager.";

        internal ConditionListEditorSerializer(CmdLevel level, int uniqueId) 
			: base(level, uniqueId, CommandName, CommandHelp) { }

        /// <summary>
        /// The arguments are ignored. The message prints only after the manager call returns.
        /// </summary>
        protected override void ViewServer(UserArgumentValues args)
        {
            EventManager.Instance.DisposeMemory(this.parentUri);
            Console.WriteLine("Event {0} selected.", this.parentUri);
        }
    }
}
