/*
 * Builds the command tree for event diagnostics. A top level holds two entries taken from other
 * converters and a Refresh command, and Refresh creates one child level for each event the
 * EventManager singleton lists. Each child level constructs a set of per-event command objects and
 * passes itself to them as their parent, among them a destination lister and a delete command. No
 * per-event levels exist until Refresh runs, and each run replaces the levels built by the
 * previous run.
 */
using System;
using System.Collections.Generic;

using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    #region CmdLevels
    #region EventDictionaryDriveConverter
    class EventDictionaryDriveConverter : CmdLevel
    {
        public const string complete = "Refresh";
        /// <summary>
        /// Holds the levels added by the last Refresh, so the next Refresh can remove exactly those
        /// before rebuilding.
        /// </summary>
        private List<CmdLevel> drive = new List<CmdLevel>();

        internal EventDictionaryDriveConverter(string programLevelCode, string programLevelKey)
            : base(programLevelCode, programLevelKey)
        {
            this.AddCmd(new TreeNodeProviderDriveConverter().SortVector());
            this.AddCmd(new MemoryFactoryDriveConverter().CheckComponent());
            this.AddCmd(new Cmd(complete, "Refresh commands at this level", new CmdDelegate(Refresh)));
        }

        private void Refresh()
        {
            drive.ForEach(RemoveEventContextDriveConverter);
            drive.Clear();

            // Each unique id from ExtractIcon becomes a level only when AllocateImage returns a
            // value for it, and a null result skips that id. The level code E{n} uses the returned
            // value, while the commands inside the level get the unique id.
            foreach (int uid in Singleton<EventManager>.Instance.ExtractIcon)
            {
                int? rid = Singleton<EventManager>.Instance.AllocateImage(uid);

                if (rid != null)
                {
                    EventContextDriveConverter ev = new EventContextDriveConverter(rid.Value, uid);
                    AddCmd(ev);

                    drive.Add(ev);
                }
            }
        }
        private void RemoveEventContextDriveConverter(CmdLevel ev)
        {
            RemoveCmd(ev);
        }
    }
    #endregion

    #region EventContextDriveConverter
    class EventContextDriveConverter : CmdLevel
    {
        private readonly int rid;

        /// <summary>
        /// The objects constructed below receive this level and the unique id. The ones built on
        /// EventCommandDriveConverter add their command to the parent while they are constructed,
        /// so they need not be stored.
        /// </summary>
        internal EventContextDriveConverter(int rid, int uid)
            : base(string.Format("E{0}", rid), string.Format("Commands for Event {0} ({1})", rid, uid))
        {
            this.rid = uid;

            new XmlFileManagerDriveConverter(this, uid);
            new EventDeleteCommandDriveConverter(this, uid);
            new ComponentStackDriveConverter(this, uid);
            new ReferenceDesignerDriveConverter(this, uid);
            new EventDestinationCommandsDriveConverter(this, uid);
            new LineSiteDriveConverter(this, uid);
        }
    }
    #endregion

    #region EventDestinationCommandsDriveConverter

    class EventDestinationCommandsDriveConverter : PluginHelperDriveConverter<EventDestination, EventDestinationType>
    {
        private const string complete = "ListDests";
        private const string description = "List Event Destinations in the Event.";

        public EventDestinationCommandsDriveConverter(CmdLevel parent, int rid)
            : base(complete, description, parent, rid)
        { }

        protected override List<EventDestination> Aggregate
        {
            get
            {
                // Returns null when no event has this unique id, and the base Command then reports
                // an error instead of printing a table.
                Event ev = Singleton<EventManager>.Instance.FindEventByUniqueId(rid);
                return ev?.GetEventDestinationsCopy();
            }
        }
    }
    #endregion

    #region EventDeleteCommandDriveConverter
    class EventDeleteCommandDriveConverter : EventCommandDriveConverter
    {
        private const string complete = "DELeteevent";
        private const string description = "Delete Event from the EventManager.";

        internal EventDeleteCommandDriveConverter(CmdLevel parent, int uid)
            : base(parent, uid, complete, description)
        { }
        protected override void Command(UserArgumentValues input)
        {
            // Passes the stored unique id to the manager's SortOptions and then prints the
            // message; no result is checked before printing.
            Singleton<EventManager>.Instance.SortOptions(this.rid);
            Console.WriteLine("Event {0} deleted.", rid);
        }
    }
    #endregion

    #endregion
}
