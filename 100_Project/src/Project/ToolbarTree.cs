/*
 * A child worker whose run fetches the server's callbacks registered for one CallbackOpType and
 * invokes each one, in list order, with this client's details and that type.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class ToolbarTree : FileSerializer
    {
        private readonly CallbackOpType callbackType;
        private readonly ProxyClientDetails clientDetails;

        private static readonly SeverityTraceSource tracer = new SeverityTraceSource("CommandCallbackWorkElement", true);

        /// <summary>
        /// The worker name combines the callback type and the client tag. A null priority keeps the
        /// parent's priority through the base constructor.
        /// </summary>
        public ToolbarTree(FileSerializer parent, CallbackOpType type, ProxyClientDetails details, ThreadPriority? priority = null)
            : base(parent, type + " Callbacks for " + details.TagName, priority)
        {
            this.callbackType = type;
            this.clientDetails = details;
        }
        
        protected override void ToggleAssistant()
        {
            List<CommandLayout> callbacks = Singleton<ClientResolver>.Instance.Server.Callbacks.SearchServer(this.callbackType);
            tracer.TraceEvent(TraceEventType.Information, 0, "DoTheWork calling for client {0} callback type {1}", this.clientDetails.TagName, this.callbackType);
            // If a callback throws, the later callbacks are skipped and the exception reaches the
            // base UpdateMethod, which passes it to UncheckDisk.
            callbacks.ForEach(this.InvokeCallback);
        }

        private void InvokeCallback(CommandLayout callback)
        {
            callback.ExtractGroup(this.clientDetails, this.callbackType);
        }
    }
}
