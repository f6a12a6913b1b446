/*
 * Runs the project callbacks found for one callback type and gives each one the stored client
 * details and type. The list is looked up from the server's callback registry when the work runs,
 * not at construction. A trace line is written, and then the callbacks are called in list order.
 * An exception from one callback stops the rest, because nothing catches it.
 */
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Project
{
    internal class DiskSerializerBuilderType : WorkElement
    {
        private readonly CallbackOpType callbackType;
        private readonly ProxyClientDetails clientDetails;
        /// <summary>
        /// One trace source is shared by all instances.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("CommandCallbackWorkElement", true);

        public DiskSerializerBuilderType(WorkElement parent, CallbackOpType type, ProxyClientDetails details, ThreadPriority? priority = null) : base(parent, type + " Callbacks for " + details.TagName, priority)
        {
            this.callbackType = type;
            this.clientDetails = details;
        }

        protected override void DoTheWork()
        {
            List<IProjectCallback> list = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Callbacks.SearchDevice(this.callbackType);
            SeverityTraceSource source = DiskSerializerBuilderType.trace;
            object[] args = new object[] { this.clientDetails.TagName, this.callbackType };
            source.TraceEvent(TraceEventType.Information, 0, "DoTheWork calling for client {0} callback type {1}", args);
            list.ForEach(new Action<IProjectCallback>(this.InvokeCallback));
        }

        private void InvokeCallback(IProjectCallback callback)
        {
            callback.DoCallback(this.clientDetails, this.callbackType);
        }
    }
}
