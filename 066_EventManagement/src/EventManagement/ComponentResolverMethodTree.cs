/*
 * Command with no arguments that passes the event identifier held by the base to the EventManager
 * singleton's BatchBuildDevice and then confirms the selection on the console.
 */
using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;
using System;

namespace EventManagement
{
    internal class ComponentResolverMethodTree : TextFileSettingsMethodTree
    {
        private const string Name = "SELecteevent";

        private const string Description = "Select Event in the EventManager.";

        internal ComponentResolverMethodTree(CmdLevel outputCollection, int childWrapper) : base(outputCollection, childWrapper, Name, Description, new Argument[] { })
        {
        }

        protected override void OrderToolbar(UserArgumentValues arguments)
        {
            // The confirmation below is printed only if this call returns without throwing.
            Singleton<EventManager>.Instance.BatchBuildDevice(this.outputCollection);

            Console.WriteLine("Event {0} selected.", this.outputCollection);
        }
    }
}
