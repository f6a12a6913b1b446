/*
 * Runs the server's registered callbacks of one CallbackOpType for a single proxy client. The
 * constructor builds the status text from the op type and the client's tag, and passes an optional
 * thread priority on to the base. UncheckReference gets the callbacks from
 * Server.Callbacks.JoinAspect on the NodeRegistryTree singleton. It then calls CheckAssembly with
 * the stored client and op type on each callback, in list order.
 */
using System.Linq;
using System.Threading;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen;
using PRIRORA.UtilsLib;


namespace Project
{
    class GroupTableRegistryTree : MenuItemQueueRegistryTree
    {
        private static readonly SeverityTraceSource SystemEventTrace = new SeverityTraceSource("CommandCallbackWorkElement", true);
        private readonly CallbackOpType readModel;
        private readonly ProxyClientDetails clientRecreate;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="urlList">The parent WQ</param>
        /// <param name="cancelInitialized">What for?</param>
        /// <param name="parentVersion">The proxy that callbacks are needed from</param>
        /// <param name="childUrl">Optional for now. Thread pri for WE</param>
        public GroupTableRegistryTree(MenuItemQueueRegistryTree urlList, CallbackOpType cancelInitialized, ProxyClientDetails parentVersion, ThreadPriority? childUrl = null)
            :base(urlList, cancelInitialized + " Callbacks for " + parentVersion.TagName, childUrl)
        {
            readModel = cancelInitialized;
            clientRecreate = parentVersion;
        }

        protected override void UncheckReference()
        {
            var callbacks = Singleton<NodeRegistryTree>.Instance.Server.Callbacks.JoinAspect(readModel);
            SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "DoTheWork calling for client {0} callback type {1}", clientRecreate.TagName, readModel);

            // List.ForEach does not catch exceptions, so a throwing callback stops the callbacks
            // after it.
            callbacks.ForEach(PublishForm);
        }

        private void PublishForm(SelectionContextRegistryTree urlList)
        {
            urlList.CheckAssembly(clientRecreate, readModel);
        }
    }
}
