/*
 * Runs every callback the project server has registered for one callback type, passing each
 * callback the client details given at construction. The description is built from the type and
 * the tag name, so type X with tag T gives "X Callbacks for T".
 */
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ProjectLib
{
    /// <summary>
    /// A work element that executes callback commands for the given callback type.
    /// </summary>
    internal class CommandCallbackWorkElement : WorkElement
    {
        private readonly CallbackOpType callbackType;
        private readonly ProxyClientDetails clientDetails;

        public CommandCallbackWorkElement(WorkElement parent, CallbackOpType callbackType, ProxyClientDetails clientDetails, ThreadPriority? priority = null)
            : base(parent, string.Concat(callbackType.ToString(), " Callbacks for ", clientDetails.TagName), priority)
        {
            this.callbackType = callbackType;
            this.clientDetails = clientDetails;
        }

        /// <summary>
        /// Shared by all instances and used only for the information trace in DoTheWork.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("CommandCallbackWorkElement");

        protected override void DoTheWork()
        {
            var callbacks = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Callbacks.GetCallbacks(callbackType);

            traceSource.TraceEvent(TraceEventType.Information, 0,
                "DoTheWork calling for client {0} callback type {1}", clientDetails.TagName, callbackType);
            // Callbacks run one after another in list order on this element's thread, and an
            // exception from one skips the ones after it.
            callbacks.ForEach(RunCallback);
        }

        private void RunCallback(IProjectCallback callback)
        {
            callback.DoCallback(clientDetails, callbackType);
        }
    }
}
