using LZ4;

#region Using directives

using System;
using System.Diagnostics;
using System.Linq;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;
using PRIRORA.NetworkTypes.DirectData;

using Assembly = System.Reflection.Assembly;
using System.Reflection;

#endregion

namespace Project
{
    /// <summary>
    ///     DoProxyClientWork
    /// </summary>
    public class LineSite : FileSerializer {
        #region Instance data

        private ImageQueue proxy;
        private ClientWorkRequestEventArgs clientWorkRequest;

        #endregion

        /// <summary>
        ///     Create a new instance
        /// </summary>
        /// <param name="parent">The parent work element</param>
        /// <param name="description">Description of the work</param>
        /// <param name="proxyClient">The proxy client to process the <paramref name="dataArgs" /></param>
        /// <param name="dataArgs">The data for the proxy client</param>
        public LineSite(FileSerializer parent, string description, ImageQueue proxyClient, 
            ClientWorkRequestEventArgs dataArgs)
            : base(parent, proxyClient.Details.TagName + @":" + description) {
            // The base description above already reads TagName, so a null proxyClient throws there
            // before this line runs.
            Proxy = proxyClient;
            ClientWorkRequest = dataArgs;
            // The request description is overwritten, and it is used below to build the error
            // message shown to the user.
            ClientWorkRequest.Description = description;
        }

        #region WorkElement implementation

        #region ProjectHandler

        /// <summary>
        ///     Pass the work on to the <see cref="ClientWorkRequest" />Proxy
        /// </summary>
        protected override void ToggleAssistant() {
            traceSource.TraceEvent(TraceEventType.Verbose, 0,
                "DoTheWork called on proxy {0} with request type {1}", 
                Proxy, ClientWorkRequest.GetType());

            // Input data is copied into the request before it is sent, so the request is the only
            // thing passed to the proxy.
            foreach (var wd in InputData)
                ClientWorkRequest.InputData.Add(wd);

            try {
                // Priority is only copied when one is set, so any priority already on the request
                // is kept.
                if (Priority != null) ClientWorkRequest.Priority = Priority;

                // Do the client work
                Proxy.ChangeMethod(ClientWorkRequest);
            } catch (Exception) {
                // The user message is set from the request status, then the original exception is
                // rethrown unchanged.
                UserErrorMessage = ClientWorkRequest.Description + ": " + ClientWorkRequest.StatusString;
                throw;
            }

            // Output data is only copied after a successful call. When the call fails, none of the
            // partial output is passed on.
            foreach (var wd in ClientWorkRequest.OutputData)
                OutputData.Add(wd);
        }

        /// <summary>
        ///     This WorkElement cannot be used to create further WorkElements
        /// </summary>
        protected override void RemoveFile(FileSerializer parent) {
            // This element is always a leaf. Any attempt to create a derived element from it
            // throws.
            throw new InvalidOperationException("Cannot create derived WorkElements from ClientWorkElement");
        }

        #endregion

        #endregion

        #region Properties

        private static readonly SeverityTraceSource traceSource = 
            new SeverityTraceSource("ClientWorkElement", true);

        public ImageQueue Proxy {
            get { return proxy; }
            protected set { proxy = value; }
        }

        /// <summary>
        /// This is the actual request, which will contain details of the response through its
        /// sub-classes
        /// </summary>
        public ClientWorkRequestEventArgs ClientWorkRequest {
            get { return clientWorkRequest; }
            private set { clientWorkRequest = value; }
        }
        #endregion
    }
}
