/*
 * Runs one client request as a step of a work tree. The element's input data and any priority are
 * copied onto the ClientWorkRequest, the ProxyClient processes it, and the request's output data
 * is appended to the element's output. The element is a leaf and refuses children.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;

namespace PRIRORA.ProjectLib
{
    public class ClientWorkElement : WorkElement
    {
        #region Private Fields

        private static readonly SeverityTraceSource Debugger = new SeverityTraceSource("ClientWorkElement");

        private ProxyClient proxy;
        private ClientWorkRequest clientRequest;

        #endregion

        #region Constructors

        public ClientWorkElement(WorkElement parentElement, ProxyClient proxy, ClientWorkRequest clientRequest) : base(parentElement, clientRequest.Description)
        {
            Proxy = proxy;
            ClientWorkRequest = clientRequest;
        }
        #endregion

        #region Public Properties

        public ProxyClient Proxy
        {
            get => proxy;
            protected set => proxy = value;
        }

        public ClientWorkRequest ClientWorkRequest
        {
            get => clientRequest;
            private set => clientRequest = value;
        }

        #endregion
        protected override void DoTheWork()
        {
            Debugger.TraceEvent(TraceEventType.Information, 0, $@"DoTheWork called on proxy {this.Proxy} with request type {ClientWorkRequest.GetType()}");

            // AddRange appends, so anything already in the request's input list stays ahead of
            // this element's inputs.
            ClientWorkRequest.InputData.AddRange(InputData);
            
            try
            {
                // A null Priority leaves the request's own priority untouched.
                if (Priority != null)
                    ClientWorkRequest.Priority = Priority;

                this.Proxy.ProcessRequest(this.ClientWorkRequest);
            }
            catch (Exception)
            {
                // On failure the request's StatusString becomes the user-facing error and the
                // exception is rethrown, so no output data is copied.
                UserErrorMessage = this.ClientWorkRequest.StatusString;
                throw;
            }

            this.OutputData.AddRange(this.ClientWorkRequest.OutputData);

        }

        protected override void AddChildWorkElement(WorkElement child)
        {
            throw new InvalidOperationException("Cannot create derived WorkElements from ClientWorkElement");
        }
    }
}
