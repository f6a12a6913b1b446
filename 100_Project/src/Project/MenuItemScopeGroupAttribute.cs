/*
 * Runs the project callbacks the server returns for one operation type, passing each callback the
 * client details and that type. The work description is built from the callback type and the
 * client's tag name, and the optional thread priority goes to the base unchanged.
 */
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Project
{
    internal class MenuItemScopeGroupAttribute : WorkElement
    {
        private readonly CallbackOpType opType;

        private readonly ProxyClientDetails clientDetails;

        public MenuItemScopeGroupAttribute(WorkElement parent, CallbackOpType callbackType, ProxyClientDetails details, System.Threading.ThreadPriority? priority = default(System.Threading.ThreadPriority?)) : base(parent, callbackType + " Callbacks for " + details.TagName, priority)
        {
            opType = callbackType;
            clientDetails = details;
        }

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("CommandCallbackWorkElement");

        protected override void DoTheWork()
        {
            List<IProjectCallback> callbacks = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Callbacks.AttachConnection(opType);
            Log.TraceEvent(TraceEventType.Information, 0, "DoTheWork calling for client {0} callback type {1}", clientDetails.TagName, opType);
            // Callbacks run one at a time in list order, so an exception from one stops the rest.
            callbacks.ForEach(InvokeCallback);
        }

        private void InvokeCallback(IProjectCallback callback)
        {
            callback.DoCallback(clientDetails, opType);
        }
    }
}
