/*
 * Abstract base for per-event commands. It keeps the event's unique id and registers a command
 * that calls the subclass's ViewServer, in the given level, during construction.
 */
using System;

using PRIRORA.CmdInterp;

namespace PRIRORA.EventManagement
{
    abstract class QueueSetEditorSerializer
    {
        protected readonly int parentUri;

        protected QueueSetEditorSerializer(CmdLevel level, int uniqueId, String name, String help, params Argument[] arguments)
        {
            this.parentUri = uniqueId;
            // Any extra arguments are declared on the command, so the parser knows them before
            // ViewServer reads them.
            level.AddCmd(new Cmd(name, help, ViewServer, arguments));
        }
        protected abstract void ViewServer(UserArgumentValues args);
    }
}
