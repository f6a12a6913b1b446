/*
 * Builds the command-line tree for one event: EventCmdLevel creates a level named after the event
 * number and constructs each sub-command against it. EventCmd and EventModuleCmd register
 * themselves in their constructors by adding a Cmd bound to their own Execute override.
 * Constructing one is therefore enough to publish it, and the created object need not be kept.
 * DeleteEventCmd is the one concrete command class in this file, and it acts on the EventManager
 * singleton.
 */
using PRIRORA.CmdInterp;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;

namespace EventManagement
{
    internal abstract class EventCmd
    {
        protected readonly int eventId;
        protected abstract void Execute(UserArgumentValues args);
        /// <summary>
        /// eventId is stored before AddCmd, so it is already set whenever the bound Execute runs.
        /// The delegate binds to the subclass override even though this runs before the subclass
        /// constructor body.
        /// </summary>
        protected EventCmd(CmdLevel level, int eventId, string name,
            string help,
            params Argument[] arguments)
        {
            this.eventId = eventId;

            level.AddCmd(new Cmd(name, help,
                Execute, arguments));
        }
    }

    internal abstract class EventModuleCmd
    {
        protected readonly int eventId;
        protected readonly int moduleId;
        protected abstract void Execute(UserArgumentValues args);
        /// <summary>
        /// Same self-registration as EventCmd, additionally holding the module id for the
        /// subclass's Execute.
        /// </summary>
        protected EventModuleCmd(CmdLevel level, int eventId, int moduleId,
            string name, string help,
            params Argument[] arguments)
        {
            this.eventId = eventId;
            this.moduleId = moduleId;
            level.AddCmd(new Cmd(name, help, Execute, arguments));
        }
    }

    internal class DeleteEventCmd : EventCmd
    {
        private const string CmdName = "DELeteevent";
        private const string CmdHelp = "Delete Event from the EventManager.";

        internal DeleteEventCmd(CmdLevel level, int eventId)
            : base(level, eventId, CmdName, CmdHelp)
        {
        }

        protected override void Execute(UserArgumentValues args)
        {
            // Works on the stored event id through the EventManager singleton, then prints the
            // confirmation to the console.
            Singleton<EventManager>.Instance.DeployContext(eventId);
            System.Console.WriteLine("Event {0} deleted.", eventId);
        }
    }

    internal class EventCmdLevel : CmdLevel
    {
        private readonly int eventId;

        /// <summary>
        /// For event number 3 with id 42, the level is named E3 with the help text Commands for
        /// Event 3 (42).
        /// </summary>
        internal EventCmdLevel(int eventNumber, int eventId)
            : base(string.Format("E{0}", eventNumber), string.Format("Commands for Event {0} ({1})", eventNumber, eventId))
        {
            this.eventId = eventId;

            /*  add each Event sub-command here */
            new ComponentResolverMethodTree(this, eventId);
            new DeleteEventCmd(this, eventId);
            new ReferenceResolverMethodTree(this, eventId);
            new TextFileInvokerMethodTree(this, eventId);
            new AssistantEventArgsMethodTree(this, eventId);
        }
    }
}
