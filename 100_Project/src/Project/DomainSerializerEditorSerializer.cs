using System.Threading;

using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    /// <summary>
    /// Singleton work element that processes the client command callback class.
    /// </summary>
    internal class DomainSerializerEditorSerializer : WorkElement
    {
        /// <summary>
        /// The arguments.
        /// </summary>
        private readonly CallbackOpType uriCache;

        /// <summary>
        /// The client.
        /// </summary>
        private readonly ProxyClientDetails queryHeader;

        /// <summary>
        /// Initialises a new instance of the <see cref="DomainSerializerEditorSerializer"/> class.
        /// </summary>
        /// <param name="parentUri">
        /// The parent work element.
        /// </param>
        /// <param name="cancelAvailable">
        /// The callback type to process.
        /// </param>
        /// <param name="containerDisposed">
        /// The client receiving the callback.
        /// </param>
        /// <param name="sessionPosition">
        /// The thread priority.
        /// </param>
        public DomainSerializerEditorSerializer(WorkElement parentUri, CallbackOpType cancelAvailable, ProxyClientDetails containerDisposed, ThreadPriority? sessionPosition = null)
            : base(parentUri, $"{cancelAvailable} Callbacks for {containerDisposed.TagName}", sessionPosition)
        {
            // The callback type and the client are fixed when the element is built, and every
            // callback in the run receives them.
            this.uriCache = cancelAvailable;
            this.queryHeader = containerDisposed;
        }

        /// <summary>
        /// Log Source.
        /// </summary>
        private static readonly SeverityTraceSource cancelAvailable = new SeverityTraceSource("CommandCallbackWorkElement");

        /// <summary>
        /// Callback to the client.
        /// </summary>
        protected override void DoTheWork()
        {
            //// Get the callbacks.
            var callbacksToDo = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Callbacks.PublishSelection(this.uriCache);

            // This is logged after the callbacks are fetched and before any of them runs.
            cancelAvailable.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "DoTheWork calling for client {0} callback type {1}", this.queryHeader.TagName, this.uriCache);

            //// Do the callbacks.
            callbacksToDo.ForEach(this.CleanSolution);
        }

        /// <summary>
        /// Runs a callback for the client.
        /// </summary>
        /// <param name="parentUri">The callback.</param>
        private void CleanSolution(IProjectCallback parentUri)
        {
            // Each callback is given the client and the type, so one callback object can serve
            // several clients.
            parentUri.DoCallback(this.queryHeader, this.uriCache);
        }
    }
}
