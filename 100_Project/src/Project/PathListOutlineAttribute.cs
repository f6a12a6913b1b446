/*
 * Runs every callback the project server returns for one callback type and passes each one the
 * client details. The list is fetched when the work runs, not at construction. Callbacks are
 * invoked one after another in list order, and an exception from one stops the rest.
 */
using System.Collections.Generic;
using System.Threading;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace Project
{
    internal class PathListOutlineAttribute : WorkElement
    {
        private readonly CallbackOpType callbackType;
        private readonly ProxyClientDetails client;

        public PathListOutlineAttribute( WorkElement parent, CallbackOpType type, ProxyClientDetails clientDetails, ThreadPriority? priority = null )
            : base( parent, type + " Callbacks for " + clientDetails.TagName, priority )
        {
            callbackType = type;
            client = clientDetails;
        }

        private static readonly SeverityTraceSource log = new SeverityTraceSource( "CommandCallbackWorkElement" );
        protected override void DoTheWork()
        {
            List<IProjectCallback> callbacks = Singleton<PRIRORA.ProjectLib.Project>.Instance.Server.Callbacks.ShowNetwork( callbackType );
            log.TraceEvent( System.Diagnostics.TraceEventType.Information, 0, "DoTheWork calling for client {0} callback type {1}", new object[] { client.TagName, callbackType } );
            callbacks.ForEach( ExecuteEvent );
        }

        private void ExecuteEvent( IProjectCallback callback )
        {
            callback.DoCallback( client, callbackType );
        }
    }
}
