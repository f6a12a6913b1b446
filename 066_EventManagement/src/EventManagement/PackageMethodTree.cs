/*
 * Command with no arguments that calls AddPath on the EventManager singleton for the event
 * identifier held by the base, then reports the UniqueId of the returned EventSource as a new
 * source.
 */
using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;
using System;

namespace EventManagement
{
    /// <summary>
    /// Method tree for creating a new EventSource
    /// </summary>
    internal class PackageMethodTree : TextFileSettingsMethodTree
    {
        private const string Name = "NEWeventSource";

        private const string Description = "Create New Source for the Event.";

        internal PackageMethodTree(CmdLevel outputCollection, int childWrapper) : base(outputCollection, childWrapper, Name, Description, new Argument[] { })
        {
        }

        protected override void OrderToolbar(UserArgumentValues arguments)
        {
            EventSource source = Singleton<EventManager>.Instance.AddPath(this.outputCollection);

            // The printed id comes from the returned source, not from the event identifier passed
            // to AddPath.
            Console.WriteLine("Event Source {0} created.", source.UniqueId);
        }
    }
}
