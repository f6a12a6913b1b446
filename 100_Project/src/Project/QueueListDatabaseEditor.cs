/*
 * Runs the project server's callbacks of one operation type for one client. DoTheWork asks the
 * server's callback registry for the callbacks of that type, logs the call, and invokes each
 * callback in list order with the client details and the type.
 */
using System.Collections.Generic;
using System.Diagnostics;

using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class QueueListDatabaseEditor : WorkElement
    {
        #region PALogData

        static readonly SeverityTraceSource log = new SeverityTraceSource("CommandCallbackWorkElement");

        #endregion

        #region PAPrivateInterfaces

        private readonly CallbackOpType callbackType;
        private readonly ProxyClientDetails clientDetails;

        #endregion PAPrivateInterfaces

        #region PAPublicInterfaces

        public QueueListDatabaseEditor(WorkElement parent, CallbackOpType opType, ProxyClientDetails details, System.Nullable<System.Threading.ThreadPriority> priority = null)
            : base(parent, opType + " Callbacks for " + details.TagName, priority)
        {
            callbackType = opType;
            this.clientDetails = details;
        }

        #endregion PAPublicInterfaces

        #region PAProtectedInterfaces

        protected override void DoTheWork()
        {
            List<IProjectCallback> callbacks = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Callbacks.EnableQueue(callbackType);
            
            log.TraceEvent(TraceEventType.Information, 0, @"DoTheWork calling for client {0} callback type {1}", clientDetails.TagName, callbackType);

            // An exception from one callback stops the rest of the list and propagates out of this
            // element.
            callbacks.ForEach(InvokeCallback);
        }

        #endregion PAProtectedInterfaces

        #region PAUtilityInterfaces

        private void InvokeCallback(IProjectCallback element)
        {
            element.DoCallback(clientDetails, callbackType);
        }
        #endregion PAUtilityInterfaces
    }
}
