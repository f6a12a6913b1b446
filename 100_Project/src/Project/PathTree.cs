using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;

namespace Project
{
    /// <summary>
    /// Work element that sends one request to a single client proxy and collects the results.
    /// </summary>
    public class PathTree : IconStream
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ClientWorkElement", true);

        private ControlManager proxy;

        private ClientWorkRequestEventArgs clientWorkRequest;

        public PathTree(IconStream parent, string description, ControlManager proxy, ClientWorkRequestEventArgs request)
            : base(parent, proxy.Details.TagName + ":" + description, null)
        {
            Proxy = proxy;
            ClientWorkRequest = request;
            ClientWorkRequest.Description = description;
        }

        public ControlManager Proxy
        {
            get
            {
                return proxy;
            }
            protected set
            {
                proxy = value;
            }
        }

        public ClientWorkRequestEventArgs ClientWorkRequest
        {
            get { return clientWorkRequest; }
            private set { clientWorkRequest = value; }
        }

        /// <summary>
        /// Do the work on the proxy and update all data outputs.
        /// </summary>
        protected override void UpdatePath()
        {
            trace.TraceEvent(TraceEventType.Information, 0, "DoTheWork called on proxy {0} with request type {1}", Proxy, ClientWorkRequest.GetType());

            // The element's inputs are passed on to the client together with the request.
            ClientWorkRequest.InputData.AddRange(InputData);

            try
            {
                // The priority is overridden only when one is set; otherwise the request keeps its
                // own.
                if (Priority != null) ClientWorkRequest.Priority = Priority;
                Proxy.ReplaceToolbar(ClientWorkRequest);
            }
            catch (Exception)
            {
                // The user message records which request failed before the exception is rethrown.
                UserErrorMessage = ClientWorkRequest.Description + ": " + ClientWorkRequest.StatusString;
                throw;
            }

            OutputData.AddRange(ClientWorkRequest.OutputData);
        }

        /// <summary>
        /// We cannot create a new work element from this type.
        /// If such a thing were to happen, we would end up in a 
        /// chain of recursive calls without end.
        /// </summary>
        /// <param name="parent"></param>
        protected override void EditSolution(IconStream parent)
        {
            throw new System.InvalidOperationException("Cannot create derived WorkElements from ClientWorkElement");
        }

    }
}
