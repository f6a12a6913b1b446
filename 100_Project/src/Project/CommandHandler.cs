/*
 * Maps each command id to one handler and forwards that command's status updates to it as a
 * percentage. Once the command reports a finished state, the handler's DetachBookmark is set and
 * the handler is dropped. An update for an id with no registered handler is ignored.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
namespace Project
{
    internal class CommandHandler
    {
        private readonly Dictionary<int, PluginLoaderRegistryTree> handlersByCommandId = new Dictionary<int, PluginLoaderRegistryTree>();
        private readonly SeverityTraceSource trace;
        public CommandHandler(SeverityTraceSource trace)
        {
            this.trace = trace;
        }
        public void RegisterHandler(int commandId, PluginLoaderRegistryTree handler)
        {
            // Only the first handler for an id is kept; a later one is logged as an error and
            // discarded.
            if (!handlersByCommandId.ContainsKey(commandId))
            {
                handlersByCommandId[commandId] = handler;
            }
            else
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RegisterHandler: Cannot register more than one handler for command ID " + commandId);
            }
        }
        public void HandleCommandStatus(int commandId, GroupStackRegistryTree commandStatus)
        {
            // Both states count as finished, and a finished command always reports 100 whatever
            // CompletionPercent holds, so 40 becomes 100.
            bool isFinished = commandStatus.State == PageResolverRegistryTree.childUrl || commandStatus.State == PageResolverRegistryTree.cancelInitialized;
            int percent = isFinished ? 100 : commandStatus.CompletionPercent;
            try
            {
                if (handlersByCommandId.ContainsKey(commandId))
                {
                    PluginLoaderRegistryTree handler = handlersByCommandId[commandId];
                    try
                    {
                        handler.Handler?.Invoke(this, new IntValueEventArgs(percent));
                    }
                    finally
                    {
                        // This runs even when the handler throws, so DetachBookmark is still set
                        // and the id is removed and can be registered again; the handler's
                        // exception is then logged by the outer catch.
                        if (isFinished)
                        {
                            handler.DetachBookmark.Set();
                            handlersByCommandId.Remove(commandId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Exception when calling event handler for command ID {0}: {1}", commandId, ex);
            }
        }
    }
}
