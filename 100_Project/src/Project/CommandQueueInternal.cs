/*
 * A private nested queue of server commands, filled by any thread and drained by one consumer.
 * Enqueue adds a command at the end or the front under queueMux and then signals an
 * AutoResetEvent; Dequeue takes the head under the same lock and waits on that event while the
 * list is empty. Every change, whether enqueue, removal by job id or type, or dequeue, rebuilds a
 * snapshot of ids and command types while the lock is still held, logs it as text and raises
 * QueueCommandInfo with it. Dequeue's callback also runs inside the lock, so the caller can record
 * the command before any other thread sees the queue without it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Project.Commands;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;

namespace Project
{
    partial class CommandQueue
    {
        private class Queue
        {
            private readonly object queueMux = new object();

            /// <summary>
            /// Auto-reset: one Set releases one WaitOne. A Set with no waiter stays signaled, so a
            /// Dequeue arriving later returns at once. Several Sets collapse into one, which loses
            /// no commands because Dequeue checks the list again before each wait.
            /// </summary>
            private readonly AutoResetEvent Trigger = new AutoResetEvent(false);
            private readonly List<ServerCommand> myQueue;
            public event EventHandler<PRIRORA.NetworkTypes.Project.Commands.ServerCommandInfoListValueEventArgs> QueueCommandInfo;

            public Queue()
            {
                myQueue = new List<ServerCommand>();
            }

            public void Enqueue( ServerCommand command, bool enqFirst=false )
            {
                lock( queueMux )
                {
                    lastLog.TraceEvent(TraceEventType.Information, 0, "Queue.Enqueue called: ");

                    // Front insertion makes the command run next. Repeated front inserts run
                    // newest first: [A,B] plus C first gives [C,A,B], then D first gives
                    // [D,C,A,B].
                    if( enqFirst )
                    {
                        myQueue.Insert(0,command);
                    }
                    else
                    {
                        myQueue.Add( command );
                    }
                    OnContentsChanged();
                }

                // Set after the lock is released, so a woken consumer can take queueMux in
                // GetResponse at once.
                Trigger.Set();
            }

            /// <summary>
            /// Always called with queueMux held, so subscribers run under the lock. Any exception
            /// from building the snapshot or from a handler is logged and swallowed, so the change
            /// to the list still stands.
            /// </summary>
            private void OnContentsChanged()
            {
                try
                {
                    CommandLoader cl = new CommandLoader();
                    List<ServerCommandData> cmds = myQueue.Select(cmd => cmd.CommandData).ToList();
                    // Starts empty, and each command appends "id:type\n", for example
                    // "5:<type>\n7:<type>\n" for ids 5 and 7.
                    cl.Qcommands = "";
                    cmds.ForEach(cl.AddQCmd);
                    lastLog.TraceEvent(TraceEventType.Information, 0, "OnContentsChanged: queue is now: {0}", cl.Qcommands);

                    List<CommandInfo> infos = cmds.Select(cmd => new CommandInfo(cmd.Id, cmd.CmdType)).ToList();
                    if (QueueCommandInfo != null) QueueCommandInfo(this, new ServerCommandInfoListValueEventArgs(infos));
                }
                catch (Exception ex)
                {
                    lastLog.TraceEvent(TraceEventType.Error, 0, "OnContentsChanged: threw: {0}", ex);
                }
            }
            /// <summary>
            /// Removes only the first command whose JobId matches. With no match, FirstOrDefault
            /// gives null, Remove(null) returns false and null is returned. Listeners are notified
            /// in either case.
            /// </summary>
            public ServerCommand RemoveJob( int jobId )
            {
                SearchClass idSearch = new SearchClass();
                idSearch.idSearch = jobId;
                lock( queueMux )
                {
                    ServerCommand cmd = myQueue.FirstOrDefault(idSearch.lookForID);
                    ServerCommand rCmd = myQueue.Remove(cmd) ? cmd : null;
                    OnContentsChanged();
                    return rCmd;
                }
            }
            /// <summary>
            /// Matches the exact runtime type only, so subclasses of type stay queued. Returns the
            /// removed commands in queue order, or an empty list.
            /// </summary>
            public List<ServerCommand> RemoveJobs( Type type )
            {
                TypeSearch typeSearch = new TypeSearch();
                typeSearch.type = type;
                lock (queueMux)
                {
                    List<ServerCommand> removedCommands = myQueue.Where(typeSearch.LookeforType).ToList();
                    if (removedCommands.Count > 0)
                    {
                        myQueue.RemoveAll(typeSearch.LookforTypes);
                    }
                    OnContentsChanged();
                    return removedCommands;
                }
            }
            /// <summary>
            /// Blocks until a command is available and never returns null.
            /// </summary>
            public ServerCommand Dequeue(Action<ServerCommand> dequeued)
            {
                ServerCommand response;
                do {
                    response = GetResponse(dequeued);
                    if (response == null) {
                        Trigger.WaitOne();
                    }
                } while (response == null);
                return response;
            }
            private class TypeSearch
            {
                public Type type;

                internal bool LookforTypes(ServerCommand cmd)
                {
                    return cmd.GetType() == type;
                }
                internal bool LookeforType(ServerCommand cmd)
                {
                    return cmd.GetType() == type;
                }
            }

            private class SearchClass
            {
                public int idSearch;

                internal bool lookForID(ServerCommand cmd)
                {
                    return cmd.JobId == idSearch;
                }
            }
           
            private class CommandLoader
            {
                public string Qcommands;
                internal void AddQCmd(ServerCommandData cmd)
                {
                    Qcommands = Qcommands + cmd.Id.ToString() + ":" + cmd.CmdType.ToString() + "\n";
                }
            }
            /// <summary>
            /// Returns null when the list is empty. Otherwise it removes the head, notifies
            /// listeners and calls dequeued before releasing the lock.
            /// </summary>
            private ServerCommand GetResponse(Action<ServerCommand> dequeued)
            {
                lock (queueMux) {
                    lastLog.TraceEvent(TraceEventType.Information, 0, "Queue.Dequeue called: ");

                    if (myQueue.Count > 0 )
                    {
                        ServerCommand cmd = myQueue[0];
                        myQueue.RemoveAt(0);
                        OnContentsChanged();
                        dequeued(cmd);
                        return cmd;
                    }
                }
                return null;
            }
        }
    }
}
