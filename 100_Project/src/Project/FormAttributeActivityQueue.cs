namespace Project
{
    using System.Diagnostics;
    using System.Threading;

    using PRIRORA.Severity;
    using PRIRORA.NetworkTypes;
    using PRIRORA.ProjectLib;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// A work element that initiates callbacks in response to save and load events.
    /// Calling callbacks must be done as a special step in the save and load process since it's a thing that is done either up front or after all other stages have completed.
    /// </summary>
    /// <remarks>
    /// Don't know if it really makes sense to have this as a work element, it's probably fairly immutable.
    /// It's not nested in any of the save or load elements because it must be done in order over all stages of the save or load.
    /// </remarks>
    internal class FormAttributeActivityQueue : WorkElement
    {
        /// <summary>
        /// The trace source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("CommandCallbackWorkElement");

        /// <summary>
        /// The callback type.
        /// </summary>
        private readonly CallbackOpType callbackType;

        /// <summary>
        /// The client details.
        /// </summary>
        private readonly ProxyClientDetails clientDetails;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormAttributeActivityQueue"/> class. 
        /// </summary>
        /// <param name="parent">
        /// The parent work element.
        /// </param>
        /// <param name="callbackType">
        /// The callback type.
        /// </param>
        /// <param name="clientDetails">
        /// Client details
        /// </param>
        /// <param name="newThreadPriority">
        /// The new Thread Priority.
        /// </param>
        public FormAttributeActivityQueue(WorkElement parent, CallbackOpType callbackType, ProxyClientDetails clientDetails, ThreadPriority? newThreadPriority = null)
            : base(parent, callbackType.ToString() + " Callbacks for " + clientDetails.TagName, newThreadPriority)
        {
            // The callback type and client details are fixed at construction, so each instance
            // runs one kind of callback for one client.
            this.callbackType = callbackType;
            this.clientDetails = clientDetails;
        }

        /// <inheritdoc />
        protected override void DoTheWork()
        {
            // Callbacks are fetched when the work runs, so anything registered after construction
            // is still included.
            var callbacks = Singleton<Project>.Instance.Server.Callbacks.GetCallbacksByType(this.callbackType);
            FormAttributeActivityQueue.traceSource.TraceEvent(TraceEventType.Information, 0, "DoTheWork calling for client {0} callback type {1}", this.clientDetails.TagName, this.callbackType);
            // Callbacks run one after another on this thread; an exception from one stops the ones
            // after it.
            callbacks.ForEach(this.CallCallback);
        }

        /// <summary>
        /// Call the callback in the current thread
        /// </summary>
        /// <param name="cb">
        /// The call back.
        /// </param>
        private void CallCallback(IProjectCallback cb)
        {
            // Every callback gets the same client details and callback type.
            cb.DoCallback(this.clientDetails, this.callbackType);
        }
    }
}
