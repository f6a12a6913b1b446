/*
 * Runs the project callbacks registered for one operation type against a single client. DoTheWork
 * fetches the list for opType from the project server's callbacks, traces the call, and invokes
 * each callback in list order, passing the client details and opType.
 */
using System.Diagnostics;
using UtilsLib;
using System.Collections.Generic;
using PRIRORA.Severity;

namespace ProjectLib.FileCloner
{
    class EditorHelperDirectoryManager : WorkElement
    {
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("CommandCallbackWorkElement");

        private readonly CallbackOpType opType;
        private readonly ProxyClientDetails clientDetails;
        
        /// <summary>
        /// The description joins the operation type and the client tag name, giving text such as
        /// the op type followed by " Callbacks for " and the tag.
        /// </summary>
        public EditorHelperDirectoryManager(WorkElement parent, CallbackOpType opType, ProxyClientDetails clientDetails, System.Threading.ThreadPriority? priority = null) : base(parent, opType + " Callbacks for " + clientDetails.TagName, priority)
        {
            this.opType = opType;
            this.clientDetails = clientDetails;
        }

        protected override void DoTheWork()
        {
            List<IProjectCallback> callbacks = Singleton<Project>.Instance.Server.Callbacks.ConnectToolbox(opType);
            TraceSource.TraceEvent(TraceEventType.Information, 0, "DoTheWork calling for client {0} callback type {1}", clientDetails.TagName, opType);
            // An exception from a callback propagates out of ForEach, and the remaining callbacks
            // are not called.
            callbacks.ForEach(InvokeCallback);
        }

        void InvokeCallback(IProjectCallback callback)
        {
            callback.DoCallback(clientDetails, opType);
        }
    }
}
