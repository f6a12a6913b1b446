/*
 * Fetches the callbacks the server holds for one operation type and calls each one in list order,
 * passing the client details and that type.
 */
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Threading;

namespace Project
{
    internal class PageSettingsMemoryResolver : WorkElement
    {
        private readonly CallbackOpType _opType;

        private readonly ProxyClientDetails _details;

        /// <summary>
        /// The element name is built from the operation type and the client tag, and the optional
        /// thread priority is passed through to the base.
        /// </summary>
        public PageSettingsMemoryResolver(WorkElement element, CallbackOpType commonType, ProxyClientDetails details, ThreadPriority? priority = null)
            : base(element, commonType + " Callbacks for " + details.TagName, priority)
        {
            _opType = commonType;
            _details = details;
        }

        private static readonly SeverityTraceSource Source = new SeverityTraceSource("CommandCallbackWorkElement");

        protected override void DoTheWork()
        {
            List<IProjectCallback> callbacks = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Callbacks.LoadEditor(_opType);
            Source.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "DoTheWork calling for client {0} callback type {1}", _details.TagName, _opType);
            // ForEach does not catch anything, so an exception from one callback stops the
            // callbacks after it and propagates out of DoTheWork.
            callbacks.ForEach(DoCallback);
        }

        private void DoCallback(IProjectCallback callback)
        {
            callback.DoCallback(_details, _opType);
        }
    }
}
