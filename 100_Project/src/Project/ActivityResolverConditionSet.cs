using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using System.Threading;
using PRIRORA.Severity;
using System.Diagnostics;

namespace Project
{
    internal class ActivityResolverConditionSet : WorkElement
    {
        private readonly CallbackOpType callbackType;
        private readonly ProxyClientDetails clientDetails;

        public ActivityResolverConditionSet(WorkElement parent, CallbackOpType opType, 
            ProxyClientDetails details,
            ThreadPriority? priority = null)
            : base(
                   parent, opType + " Callbacks for " + details.TagName, priority)
        {
            callbackType = opType;
            clientDetails = details;
        }

        private static readonly SeverityTraceSource
        Tracer =
            new SeverityTraceSource("CommandCallbackWorkElement");

        /// <summary>
        /// Every callback registered for this operation type is called in turn, each with the same
        /// client details.
        /// </summary>
        protected override void DoTheWork()
        {
            var callbacks = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Callbacks.DeleteStore(callbackType);
            Tracer.TraceEvent(TraceEventType.Information,0,"DoTheWork calling for client {0} callback type {1}", clientDetails.TagName, 
                                  callbackType);
            callbacks.ForEach((InvokeCallback));
        }

        private void InvokeCallback(IProjectCallback callback)
        {
            callback.DoCallback(clientDetails, callbackType);
        }
    }
}
