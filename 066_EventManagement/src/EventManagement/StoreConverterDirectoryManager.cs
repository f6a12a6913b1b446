/*
 * Provides an abstract command bound to one event uid that registers itself on a level when
 * constructed and runs Execute when invoked.
 */
using PRIRORA.CmdInterp;


namespace EventManagement
{
    internal abstract class StoreConverterDirectoryManager
    {
        protected readonly int eventUid;


        protected StoreConverterDirectoryManager(CmdLevel level, int eventUid, string name, string description, params Argument[] arguments)
        {
            // The uid is stored before registration, so Execute can rely on it.
            this.eventUid = eventUid;
            level.AddCmd(new Cmd(name, description, Execute, arguments));
        }


        protected abstract void Execute(UserArgumentValues arguments);
    }
}
