using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using EmulatorUtils = PRIRORA.UtilsLib.Singleton<PRIRORA.ProjectLib.Project>; 

namespace Project
{ 
    /////////////////////////////////////////////////////////////////////////////////////////////// 
    // Class representing a proxy for the client on the local machine.                         // 
    /////////////////////////////////////////////////////////////////////////////////////////////// 
    internal class DriveEditorDriveConverter : ProxyClient
    {
        #region Private data members



        // Callback to get back to handle a request
        private readonly IProjectServiceCallback clientCallback;

        // Queue used to prevent multiple threads sending to client
        private readonly PcActionQueue requestQueue; 

        #endregion


        #region Constructor and inline properties

        /// <summary>
        /// The callback is stored as given; if it is null, CommsReady stays false for the life of
        /// this proxy.
        /// </summary>
        public DriveEditorDriveConverter(ProxyClientDetails details, Guid uniqueId, IProjectServiceCallback callback, ThreadPriority priority) : base(details, uniqueId)
        {
            clientCallback = callback;
            // Every request for this proxy runs on this one queue, so only one thread at a time
            // calls into the client callback.
            requestQueue = new PcActionQueue($"Local {details.Type} ProxyClient requests", s_trace, priority);
            RxManager = new RequestRxManager();
        }

        /// <summary>
        /// Clone the link
        /// </summary>
        /// <param name="details"></param>
        /// <param name="uniqueId"></param>
        /// <param name="service"></param>
        /// <param name="sendRequestQueue"></param>
        private DriveEditorDriveConverter(ProxyClientDetails details, Guid uniqueId, IProjectServiceCallback service, PcActionQueue sendRequestQueue) : base(details, uniqueId)
        {
            clientCallback = service;
            requestQueue = sendRequestQueue;
        } 

        private PcActionQueue SendRequestQueue => requestQueue; 

        #endregion

        #region Overridden members required by base class 

        public override bool CommsReady => clientCallback != null;

        /// <summary>
        /// Execute the command using the queuing service to ensure consistent behaviour
        /// </summary>
        /// <param name="request"></param>
        protected override void ExecuteWorkRequest(ClientWorkRequest request)
        { 
            // Only queues the send and returns at once; ProcessRequest then polls the client
            // status to learn when the work is done.
            SendRequestQueue.EnqueueTask(() => SendToClient(request)); 
        }

        /// <summary>
        /// Poll status
        /// </summary>
        /// <param name="request"></param>
        protected override ProcessingStatus GetClientProcessingStatus(ClientWorkRequest request)
        {
            return clientCallback.GetProcessingStatus();
        }

        /// <summary>
        /// Clone
        /// </summary>
        /// <returns></returns>
        public override ProxyClient Clone()
        {
            // The clone shares the send queue and RxManager, so disposing either instance disposes
            // the shared queue and reply manager for both.
            return new DriveEditorDriveConverter(new ProxyClientDetails(Details), UniqueId, clientCallback, SendRequestQueue)
            {
                RxManager = RxManager
            };
        }

        /// <summary>
        /// Process the execute command request 
        /// </summary>
        /// <param name="workRequest"></param>
        private void SendToClient(ClientWorkRequest workRequest) 
        { 
            // Send the request to the client - the request is processed synchronously here
            clientCallback.ExecuteWorkRequest(workRequest); 
        }

        #endregion
         
        #region IDisposable Members

        /// <summary>
        /// The base disposes the reply manager before the queue is disposed, so a queued send still
        /// pending at that point may find its reply manager already gone.
        /// </summary>
        public override void Dispose()
        { 
            base.Dispose();
            SendRequestQueue.Dispose();
        }

        #endregion
         
    }



}
