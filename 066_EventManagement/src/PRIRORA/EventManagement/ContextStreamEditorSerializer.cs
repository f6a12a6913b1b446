/*
 * Abstract command base holding two ids. During construction it registers, in the given level, a
 * command that invokes the subclass's PublishSelection with the parsed arguments.
 */
using System;

using PRIRORA.CmdInterp;

namespace PRIRORA.EventManagement
{
    abstract class ContextStreamEditorSerializer
    {
        protected readonly int parentUri;
        protected readonly int cancelAvailable;

        protected ContextStreamEditorSerializer(CmdLevel level, int firstId, int secondId, String name, String help, params Argument[] arguments)
        {
            this.parentUri = firstId;
            this.cancelAvailable = secondId;
            // The command is registered before any derived constructor body runs, but the delegate
            // is only invoked later.
            level.AddCmd(new Cmd(name, help, PublishSelection, arguments));
        }

        protected abstract void PublishSelection(UserArgumentValues args);
    }
}
