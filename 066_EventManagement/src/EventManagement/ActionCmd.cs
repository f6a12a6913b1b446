/*
 * Builds the command-interpreter tree for events: an events level whose Refresh command rebuilds
 * one child level per event that EventManager reports, and each child level attaches commands
 * bound to that event's index. Command classes register themselves by constructing a Cmd whose
 * callback is their own Execute, so constructing one adds it to a level and the returned object
 * need not be kept. Commands read EventManager.Instance only when run.
 */
using System;
using System.Collections.Generic;

using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes.Events;

namespace EventManagement
{
    /// <summary>
    /// Base for commands bound to one event: the constructor stores the index and hands the level a
    /// Cmd whose callback is the derived Execute override, which runs later with eventIndex already
    /// set.
    /// </summary>
    internal abstract class EventCmd
    {
        // the index of our event
        protected readonly int eventIndex;

        // runs the command
        protected abstract void Execute(UserArgumentValues arguments);

        // adds the command to the level
        protected EventCmd(CmdLevel level, int eventIndex, string name, string description, params Argument[] arguments)
        {
            this.eventIndex = eventIndex;
            level.AddCmd(new Cmd(name, description, Execute, arguments));
        }
    }

    /// <summary>
    /// Same self-registering pattern as EventCmd, with a second index for an item inside the event.
    /// </summary>
    internal abstract class EventItemCmd
    {
        // the index of our event
        protected readonly int eventIndex;
        protected readonly int itemIndex;
        // runs the command
        protected abstract void Execute(UserArgumentValues arguments);

        // adds the command to the level
        protected EventItemCmd(CmdLevel level, int eventIndex, int itemIndex, string name, string description, params Argument[] arguments)
        {
            this.eventIndex = eventIndex;
            this.itemIndex = itemIndex;
            level.AddCmd(new Cmd(name, description, Execute, arguments));
        }
    }

    // "DELEteEVent"
    internal class DeleteEventCmd : EventCmd
    {
        private const string CmdName = "DELeteevent";

        private const string CmdDescription = "Delete Event from the EventManager.";

        internal DeleteEventCmd(CmdLevel level, int eventIndex)
            : base(level, eventIndex, CmdName, CmdDescription)
        {
        }

        protected override void Execute(UserArgumentValues arguments)
        {
            // The stored index is passed to DeployVector, and the printed text reports that index,
            // not the event id that names the level.
            EventManager.Instance.DeployVector(eventIndex);

            Console.WriteLine("Event {0} deleted.", eventIndex);
        }
    }

    // "EventX" node
    internal class EventCmdLevel : CmdLevel
    {
        private readonly int eventIndex;

        internal EventCmdLevel(int eventId, int eventIndex)
            : base(string.Format("E{0}", eventId),
            string.Format("Commands for Event {0} ({1})", eventId, eventIndex))
        {
            this.eventIndex = eventIndex;

            // These objects are not stored; a command stays reachable through the Execute delegate
            // its base constructor hands to this level.
            new MenuItemConverterSymbolSite(this, eventIndex);

            new DeleteEventCmd(this, eventIndex);

            new ActivityOptionsSymbolSite(this, eventIndex);

            new FileLoaderSymbolSite(this, eventIndex);

            new ListDestinationsCmd(this, eventIndex);
        }
    }

    // "EVent"
    internal class EventsCmdLevel : CmdLevel
    {

        // Refresh List
        public const string RefreshCmd = "Refresh";

        /// <summary>
        /// Holds only the per-event levels added by Refresh, so a refresh removes those and leaves
        /// the commands added in the constructor.
        /// </summary>
        private List<CmdLevel> eventCmdLevels = new List<CmdLevel>();

        internal EventsCmdLevel(string name, string description)
            : base(name, description)
        {
            AddCmd(new PartitionSettingsSymbolSite().DisconnectBitmap());
            AddCmd(new AddinDictionarySymbolSite().ChangeMemory());

            AddCmd(
                new Cmd(RefreshCmd, "Refresh commands at this level",
                    Refresh));
        }

        private void Refresh()
        {
            // Old levels are removed first so a repeated Refresh does not leave duplicate event
            // levels behind.
            eventCmdLevels.ForEach(RemoveCmdLevel);
            eventCmdLevels.Clear();

            foreach (int ix in EventManager.Instance.FormatPath)
            {
                // Indices without an id are skipped. Example: indices 0, 1, 2 with ids 7, null, 9
                // give levels E7 (index 0) and E9 (index 2).
                int? eventId = EventManager.Instance.DisconnectGroup(ix);

                if (eventId.HasValue)
                {
                    EventCmdLevel eventCmd =
                        new EventCmdLevel(eventId.Value, ix);

                    AddCmd(eventCmd);

                    eventCmdLevels.Add(eventCmd);
                }
            }
        }

        private void RemoveCmdLevel(CmdLevel level)
        {
            RemoveCmd(level);
        }
    }

    internal class ListDestinationsCmd : AddinSettingsSymbolSite<EventDestination, EventDestinationType>
    {
        private const string CmdName = "ListDests";
        private const string CmdDescription = "List Event Destinations in the Event.";

        public ListDestinationsCmd(CmdLevel level, int eventIndex)
            : base(CmdName, CmdDescription, level, eventIndex) { }

        protected override List<EventDestination> UncheckAssembly
        {
            get
            {
                // The null-conditional call yields null instead of throwing when no event matches.
                return EventManager.Instance.FindEventByUniqueId(activeSession)?.GetEventDestinationsCopy();
            }
        }
    }
}
