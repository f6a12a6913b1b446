/*
 * Provides an abstract command that stores an event uid and a module uid, then registers itself on
 * the given level so that invocations run the subclass's Execute.
 */
using PRIRORA.CmdInterp;


namespace EventManagement
{
    internal abstract class QueueTreeDirectoryManager
    {
        protected readonly int eventUid;
        protected readonly int moduleUid;


        protected QueueTreeDirectoryManager(CmdLevel level, int eventUid, int moduleUid, string name, string description, params Argument[] arguments)
        {
            this.eventUid = eventUid;
            this.moduleUid = moduleUid;
            level.AddCmd(new Cmd(name, description, Execute, arguments));
        }


        protected abstract void Execute(UserArgumentValues arguments);
    }
}
