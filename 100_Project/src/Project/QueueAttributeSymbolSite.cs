namespace Project
{
    using System.Diagnostics;
    using System.Threading;

    using PRIRORA.ProjectLib;

    using PRIRORA.Severity;

    using PRIRORA.UtilsLib;
    
    /// <summary>
    /// Runs every registered project callback of one type for one client.
    /// </summary>
    internal class QueueAttributeSymbolSite : WorkElement
    {

        private static readonly SeverityTraceSource CommandCallbackWorkElement = new SeverityTraceSource("CommandCallbackWorkElement");

        private readonly CallbackOpType type;

        private readonly ProxyClientDetails Details;

        public QueueAttributeSymbolSite(
            WorkElement parent, 
            CallbackOpType callbackType, 
            ProxyClientDetails details,
            ThreadPriority? priority = default(ThreadPriority?))
            : base(
                parent, 
                callbackType + " Callbacks for " + details.TagName,
                priority)
        {
            this.type = callbackType;
            this.Details = details;
        }

        protected override void DoTheWork()
        {
            // The list is fetched once per run, so callbacks registered while it runs are not
            // called.
            System.Collections.Generic.List<IProjectCallback> jobList = Singleton<Project>.Instance.Server.Callbacks.ChangeMemory(this.type);

            QueueAttributeSymbolSite.CommandCallbackWorkElement.TraceEvent(TraceEventType.Information, 0,
                "DoTheWork calling for client {0} callback type {1}", this.Details.TagName, this.type);

            // Callbacks run in list order on this thread; an exception stops the rest of the list.
            jobList.ForEach(this.DoCallback);
        }

        private void DoCallback(IProjectCallback callback)
        {
            callback.DoCallback(this.Details, this.type);
        }
    }
}
