/*
 * Builds a ConMon client wired to the environment that MEF supplies. ExtractComponent passes the
 * shared trace source to the caller's config builder. It then constructs the client from that
 * config and the injected environment, and attaches the thread factory, the in-line start
 * callback, the imported vendor message handlers, a device-status handler and a freshly built
 * keepalive environment. Every processing thread the client asks for goes through
 * CreateProcessingThread, so it is registered with ThreadManager as a background thread. The class
 * is a Shared MEF export, so every importer in one container gets the same instance and the same
 * handler collection.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Threading;
using SolteRen;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using ConMonClient       = PRIRORA.DanteDotNet.ConMon.Client;
using ConMonClientConfig = PRIRORA.DanteDotNet.ConMon.ClientConfig;





namespace DraneNo
{
    //!
    //!  @ingroup draneNo
    //!  @{
    //! 



    /*!
     *  @brief  Builds main service(s) provided by this assembly.
     *
     *  I build the ConMon client, together with its processing
     *  thread and keepalive environment.
     *
     */
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    sealed class DeploymentProviderMemoryResolver
    { 
        /*------------------------------------------------------------



                     ##       ######    ####   ##  ##    ####    ##  ##
                     ##        ##      ##  ##  ### ##   ##  ##   ## ##
                   ######    #######   ##      ######   ##       ## 
                     ##        ##      ##      ######   ##       #### 
                     ##        ##      ##      ## ###   ##       ## ##
                     ##  ##    ##       ##  ##  ##  ##   ##  ##   ##  ##
                     ####     ####       ####   ##  ##    ####    ##  ##

        ------------------------------------------------------------*/

        readonly PRIRORA.DanteDotNet.Environment                environment;
        /// <summary>
        /// Imported once at construction and assigned to every client that ExtractComponent builds,
        /// so all clients share this one collection.
        /// </summary>
        readonly VendorMessageHandlerCollection             vendorMessageHandlers;

        /// <summary>
        /// Static, so it is shared by all instances; it is handed to the config builder, the
        /// device-status handler and the keepalive queue, so their events appear under one source
        /// name, starting at Information level.
        /// </summary>
        static readonly SeverityTraceSource                 TraceLog = new SeverityTraceSource("DraneNo.ConMonClient", SourceLevels.Information);




    #region Ctor.

        /*====


                    ##       ######    ####   ######  ######            
                    ##        ##      ##        ##    ##   #            
                    ##        ##      ##        ##    ##                 
                    ##        ##      ##        ##    ## ##             
                    ##        ##      ##        ##    ##                 
                     ##  ##   ##   #   ##  ##    ##    ##   #            
                    ######    ####     ####   ######  ######

        ====*/

        [ImportingConstructor]
        DeploymentProviderMemoryResolver( EnvironmentAccessor        testCase,
                                          VendorMessageHandlerCollection    msgHandlers )
        { 
            // Only the Environment is taken from the accessor; the accessor itself is not kept, so
            // later changes to what it exposes are not seen here.
            environment = testCase.Environment;
          // Kept for ExtractComponent, which hands it to each client it builds.
          vendorMessageHandlers = msgHandlers;

        }   /// @}end_ctor. 
    #endregion // Ctor.

    #region Methods to provide support for building the service.


       /*******
         *  For use by the ConMonClient, to create its processing thread.
         *
         *  @param threadName  The name to give to the thread.
         *  @param threadStart Start delegate for the new thread.
         *  @return            Newly-created, and added, threead.
         ***/

        static Thread                  CreateProcessingThread(String threadName, ThreadStart threadStart)
        {
            // IsBackground lets the process exit without waiting for this thread, and AboveNormal
            // priority favours it over normal-priority work.
            Thread newThread = new Thread(threadStart) { Name         = threadName, 
                                                         


                                                         IsBackground = true,
                                                         Priority     = ThreadPriority.AboveNormal           
                                                       };
            // The thread is registered with ThreadManager before being returned and is not started
            // here; starting it is left to the caller.
            ThreadManager.Add(newThread);
            // Matches the signature the client expects for BuildProcessingThread, so the method
            // group can be assigned directly below.
            return newThread;
        }


        /*****
         *  Build our keepalive-environment instance.
         *
         *  @return    The KeepaliveEnvironment instance.
         ***/

        internal static KeepaliveEnvironment  CheckPath()
        {
            // Each call creates a new keepalive environment with its own trace source and a new
            // Normal-priority PcQueue. Only the queue's EnqueueTask method is passed in, so
            // keepalive updates are handed to that queue as tasks, and the queue logs through this
            // class's TraceLog.
            return new KeepaliveEnvironment( new SeverityTraceSource("DraneNo.KeepaliveEnvironment", SourceLevels.Information),
                                             new PcQueue("DraneNo KeepAlive updates handler queue", DeploymentProviderMemoryResolver.TraceLog, ThreadPriority.Normal).EnqueueTask
                                           );

        }
    #endregion // Methods to provide support for building the service.

    #region Methods to build the service.


       /*------------------------------------------------------------



                    #####   ##     ## ##  ######     ## ##    ####### 
                   ##   ##  ##     ## ##   ##  ##   ##   ##   ##  ## 
                   ####### ##     ## ##   ##  ##  ##         ##  ## 
                   ####### ####### ## ##### ##### #####      #####  
                   ##   ##  ##  ## ## ##   ## ##  ##         ##  ## 
                   ##   ##  ##   ## ## ### ###   ##   ##    ##  ## 
                   ##   ##  ##   ## ## ###  #### ## ##     ####### 

            
        ------------------------------------------------------------*/


        /*****
         *  Build the ConMonClient..
         *
         *  @param configBuilder  Delegate to build the ConMonClientConfig
         *                        to be used by the Client instance.
         *  @return    The built Client.
         ***/

        public ConMonClient                 ExtractComponent(Func<SeverityTraceSource, ConMonClientConfig> configBuilder)
        {
            // The builder receives TraceLog so the config it builds can log under the same source;
            // the using block disposes the config when the method leaves, whether it returns
            // normally or throws.
            using (  ConMonClientConfig                config = configBuilder(DeploymentProviderMemoryResolver.TraceLog) ) 
            { 
            /// Build the environment.
            ///
            ConMonClient            client = new ConMonClient(config, environment)
                                             { BuildProcessingThread  = CreateProcessingThread
                                             };

            // ThreadManager.Add is passed as a method group, so whatever the client reports
            // through this callback gets registered the same way CreateProcessingThread registers
            // its threads.
            client.StartedProcessingInLineCallback = ThreadManager.Add;
            // Assigns the shared collection, not a copy, so handlers added to it later are visible
            // to this client too.
            client.VendorMessageHandlers           = vendorMessageHandlers;

            // A new handler is created per client, and it logs through the shared TraceLog.
            client.FenrovoVendorMessagesHandler  /// Where to find the handler that processes  
                        = new DevicesStatusUpdateHandler(DeploymentProviderMemoryResolver.TraceLog);          /// the Fenrovo vendor messages.

            // Each client gets its own keepalive environment and queue, because CheckPath builds
            // new ones on every call.
            client.KeepaliveEnvironment           = CheckPath();

            // The client is returned from inside the using block, so the config is disposed only
            // after this return value is taken.
            return client;
            }
        }   /// @}end_configureCmm.
    #endregion // Methods to build the service. 
    }
}
/// @} edit_end: draneno.
