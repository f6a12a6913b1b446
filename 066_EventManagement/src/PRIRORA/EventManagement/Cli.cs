/*
 * Builds the command-line menu tree for event management. CliEventManager is a command level with
 * create, list and refresh commands, and Refresh rebuilds one child CliModule level per numbered
 * event known to the EventManager singleton. Each CliModule fills itself by constructing menu
 * objects. The CliMenu and CliSubmenu base constructors add a Cmd to the given level, bound to the
 * subclass's handler. Because constructing them is what registers the commands, those objects are
 * created with new and never stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.EventManagement
{
    /// <summary>
    /// Only a delegate to ExecuteCommand is created in the constructor, never a call, so the
    /// subclass constructor body has run by the time the command can fire.
    /// </summary>
    abstract class CliMenu
    {
        protected readonly int EventNumber;

        /// <summary>
        /// Runs when the user invokes the command, receiving the argument values parsed against the
        /// Argument list given to the constructor.
        /// </summary>
        protected abstract void ExecuteCommand(UserArgumentValues uav);

        protected CliMenu(CmdLevel cl, int eventNumber, string commandName, string menuItemName, params Argument[] args)
        {
            EventNumber = eventNumber;
            cl.AddCmd(new Cmd(commandName, menuItemName, ExecuteCommand, args));
        }
    }

    /// <summary>
    /// Same registration pattern as CliMenu, but it also records a source number and binds
    /// BuildSubMenu instead of a plain command handler.
    /// </summary>
    abstract class CliSubmenu
    {
        protected readonly int EventNumber;
        protected readonly int SourceNumber;

        protected abstract void BuildSubMenu(UserArgumentValues uav);

        protected CliSubmenu(CmdLevel cl, int eventNumber, int srcNumber, string commandName, string menuItemName, params Argument[] args)
        {
            EventNumber = eventNumber;
            SourceNumber = srcNumber;
            cl.AddCmd(new Cmd(commandName, menuItemName, BuildSubMenu, args));
        }
    }


    #region Event Manager CLI Module

    /// <summary>
    /// The level name comes from the event number and the description from both ids; event 3 with
    /// routing id 17 gives "E3" and "Commands for Event 3 (17)".
    /// </summary>
    class CliModule : CmdLevel
    {
        private readonly int _moduleId; 

        internal CliModule(int eventNumber, int eventRoutingId)
            : base(String.Format("E{0}", eventNumber), String.Format("Commands for Event {0} ({1})", eventNumber, eventRoutingId))
        {
            _moduleId = eventRoutingId;
            new CliMenuRename(this, eventRoutingId);
            new CliMenuDelete(this, eventRoutingId);
            new CliMenuAddActions(this, eventRoutingId);
            new CliMenuDeleteActions(this, eventRoutingId);
            new CliSubmenuAddSources(this, eventRoutingId);
        }
    }

    class CliEventManager : CmdLevel
    {
        public const string RefreshCommandName = "Refresh";

        /// <summary>
        /// Holds only the levels added by the last refresh, so a new refresh removes those and
        /// leaves the create, list and refresh commands in place.
        /// </summary>
        private List<CmdLevel> _eventLevels = new List<CmdLevel>();

        internal CliEventManager(string name, string description)
            : base(name, description)
        {
            AddCmd(new CliCreateEventCommand().GetCommand());
            AddCmd(new CliListEventsCommand().GetCommand());
            AddCmd(new Cmd(RefreshCommandName, "Refresh commands at this level", RefreshEvents));
        }

        private void RefreshEvents()
        {
            // Old event levels are removed before new ones are added; without this, each refresh
            // would stack another copy of every event level.
            _eventLevels.ForEach(RemoveEventLevel);
            _eventLevels.Clear();

            foreach (int eventRoutingId in Singleton<EventManager>.Instance.EventRoutingIds)
            {
                int? eventNumber = Singleton<EventManager>.Instance.GetEventNumber(eventRoutingId);
                // Routing ids for which GetEventNumber returns no value get no level.
                if (eventNumber.HasValue)
                {
                    CliModule module = new CliModule(eventNumber.Value, eventRoutingId);
                    AddCmd(module);
                    _eventLevels.Add(module);
                }
            }
        }

        private void RemoveEventLevel(CmdLevel level)
        {
            RemoveCmd(level);
        }
    }

    #region Module Commands

    class CliMenuDelete : CliMenu
    {
        private const string CommandName = "DELeteevent";
        private const string MenuItemName = "Delete Event from the EventManager.";

        internal CliMenuDelete(CmdLevel cl, int eventNumber)
            : base(cl, eventNumber, CommandName, MenuItemName)
        {
        }

        protected override void ExecuteCommand(UserArgumentValues uav)
        {
            Singleton<EventManager>.Instance.DestroyEvent(EventNumber);
            Console.WriteLine("Event {0} deleted.", EventNumber);
        }
    }

    #endregion
    #endregion

}
