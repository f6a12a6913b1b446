/*
 * Runs every project callback registered for one operation type, passing the client details and
 * the type to each in turn. The description is built as the type plus " Callbacks for " plus the
 * client tag name. An optional thread priority is passed through to the base.
 */
using System.Threading;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    class StreamTreeMethodTree : WorkElement
    {
        static readonly SeverityTraceSource logSource = new SeverityTraceSource("CommandCallbackWorkElement");
        readonly CallbackOpType linkType;
        readonly ProxyClientDetails clientDetails;

        public StreamTreeMethodTree
            (WorkElement owner,
            CallbackOpType linkType,
            ProxyClientDetails client,
            ThreadPriority? priority = null)
            : base(owner, linkType + " Callbacks for " + client.TagName, priority)
        {
            this.linkType = linkType;
            clientDetails = client;
        }

        protected override void DoTheWork()
        {
            // Callbacks are looked up when the work runs, not at construction, so the list in
            // effect at run time is used.
            var callbacks = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Callbacks.RebuildServer(linkType);
            logSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0,
                "DoTheWork calling for client {0} callback type {1}",
                clientDetails.TagName, linkType);
            // Callbacks run one after another in list order. An exception in one stops the rest
            // and leaves Run.
            callbacks.ForEach(RegisterPane);
        }

        private void RegisterPane(IProjectCallback callback)
        {
            callback.DoCallback(clientDetails, linkType);
        }
    }
}
