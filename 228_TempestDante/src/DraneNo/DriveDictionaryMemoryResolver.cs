/*
 * Decides which network interfaces are configured and publishes the result through
 * ConfiguredInterfaces, whose setter raises ConfiguredInterfacesChanged on every assignment. The
 * constructor picks the source. If a specification provider was imported, its modes are tried in
 * priority order until one succeeds. Otherwise the config file is tried, falling back to querying
 * the CMM. The config-file and specification paths both go through ApplySpecification, while the
 * CMM path uses its own querier. In ToSpecification mode the work can finish later: the class
 * subscribes to SpecificationBecameReady and unsubscribes once the specification is ready, so
 * ConfiguredInterfaces can change after construction.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.Severity;
using PRIRORA.DraneNo.NetworkConfig;
using PRIRORA.UtilsLib;


namespace DraneNo
{
    //!
    //!  @addtogroup draneno
    //!  @{
    //! 



    /*!
     *  @brief   ConfiguredInterfaces provider for DraneNoEnvironment.
     *
     *  Determines the configured interface selections, from a provided
     *  NIC specification, from the config file or from the CMM.
     *
     */
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    [Export(typeof(IProvidesConfiguredInterfaces))]
    sealed class DriveDictionaryMemoryResolver : IProvidesConfiguredInterfaces
    { 
    #region Fields, inc. Diagnostics.

        /// <summary>
        /// Static and shared by all instances; every log event from this class goes through this
        /// one source, starting at Information level.
        /// </summary>
        static readonly SeverityTraceSource TraceLog = new SeverityTraceSource("DraneNo.NetworkConfig.NicsSelectionInitialiser"    /*< name    */,
                                                                                SourceLevels.Information                          /*< lvlStart>*/ );
        /// <summary>
        /// Stored first in the constructor because every initialisation path passes it to the
        /// resolver or querier it creates.
        /// </summary>
        readonly PRIRORA.DanteDotNet.Environment            environment;
        /// <summary>
        /// Null until an initialisation path assigns it; always written through the
        /// ConfiguredInterfaces setter so the change event fires, even when the assigned value is
        /// null.
        /// </summary>
        PerNetworkResources<ManagerInterface>           configuredInterfaces;
        /// <summary>
        /// Nullable because it is set only when InitialiseInPriorityOrder finds a mode that
        /// succeeds; construction without a specification provider leaves it null.
        /// </summary>
        ConfigurationMode?                              initialisationMode;
    #endregion   // Fields, inc. Diagnostics.


        /*------------------------------------------------------------


                     ##      #######  ######  
                    #  #    ##   ##  ##   ##  
                   #    #   ##   ##  ##   ##  
                  #      #  #######  ######   
                  ########  ##   ##  ##  ##   
                  #      #  ##   ##  ##   ##  
                 #        # ##   ##  ##    ## 

        
        ------------------------------------------------------------*/

    #region Lifecyle, for MEF construction.

        [ImportingConstructor]
        DriveDictionaryMemoryResolver(EnvironmentAccessor          environmentAccessor, 
                                      [Import(AllowDefault = true)] IProvidesNicsSpecification specificationProvider
                                     )
        {
            // Must come before any initialisation below, since each path reads this field.
            environment = environmentAccessor.Environment;

            // With a provider present, the config file and the CMM are used only if they appear
            // among the provider's modes; the fallback chain below is skipped.
            if ( specificationProvider != null )
            {
                // Several modes may be tried in turn; the first that reports success stops the
                // search.
                InitialiseInPriorityOrder(specificationProvider);             /// Configure via the provided IProvidesNicsSpecification service.
            }
            else if ( ! InitialiseFromConfigFile() )
            {
                // The result is ignored; if the CMM query also fails, ConfiguredInterfaces stays
                // null after construction.
                InitialiseFromCmm();                          /// Configure via interrogating the CMM. 
            }
        }
    #endregion  // Lifecyle, for MEF construction.




        /*------------------------------------------------------------



                    ##
                   #  #
                  #    #
                 #      #
                 ########
                 #      #
                #        #

        
        ------------------------------------------------------------*/

    #region IProvidesConfiguredInterfaces.
        /*
         *  IProvidesConfiguredInterfaces.
         ***/

        public PerNetworkResources<ManagerInterface> ConfiguredInterfaces
        {
            // Returns null if no path has succeeded, and callers must handle that case.
            get { return configuredInterfaces; }
            // Every assignment raises the event, including null and a value equal to the current
            // one, so subscribers cannot assume the set has actually changed.
            private set { configuredInterfaces = value;  RaiseConfiguredInterfacesChanged(); }
        }

        /// <summary>
        /// Raised during construction, it reaches no one, since nobody can subscribe before the
        /// object exists; only later assignments from OnSpecificationBecameReady reach subscribers.
        /// </summary>
        public event EventHandler ConfiguredInterfacesChanged;
                                                /// ^ This event is raised whenever ConfiguredInterfaces is set.
        void RaiseConfiguredInterfacesChanged()
        {
            // The null-conditional call makes raising with no subscribers a no-op; handlers run
            // synchronously on the thread doing the assignment.
            ConfiguredInterfacesChanged?.Invoke(this, EventArgs.Empty);
        }
    #endregion // IProvidesConfiguredInterfaces.

    #region IProvidesConfiguredInterfaces Members.


        /*******
         *  Enumeration of initialisation mode. 
         ***/

        public  ConfigurationMode?              InitialisationMode 
        { 
            // Null means no priority-ordered mode succeeded, or no specification provider was
            // imported.
            get { return initialisationMode; } 
            // Written only by InitialiseInPriorityOrder.
            private set { initialisationMode = value; }
        }


        /*******
         *  Return a string listing the configured NICs.
         ***/

        string      ConfiguredNicsText => ConfiguredInterfaces == null ? String.Empty : ConfiguredInterfaces.AsString(false, false, ",");
    #endregion /// IProvidesConfiguredInterfaces Members.
    #region Initialise from CMM.


       /*------------------------------------------------------------



                     #####    ######  #    #
                    ##   ##   ##   ## ##   #
                    #        ##   ## # #  #
                     #####   #####   #  # #
                         #   ##      #   ##
                    ##   ##  ##      #    #
                     #####   ###     #    #

            
        ------------------------------------------------------------*/

        /*******
         *  Rebuild dictionary of configured NICs by querying
         *  the CMM. 
         *
         *  @return  True if successful, false otherwise.
         ***/

        bool InitialiseFromCmm()
        {
            // The result is assigned inside the using block, so the change event fires before the
            // querier is disposed.
            using ( PartitionEventArgsMemoryResolver querier = new PartitionEventArgsMemoryResolver( environment, "CMM interfaces query" ) )
            { ConfiguredInterfaces = querier.RebuildLineAndJoinDirectory(); 
            }
            // The null result may already have been published through the change event before this
            // failure is logged.
            if ( ConfiguredInterfaces == null )
            {
                // The failure is logged as Error, and the false result lets a priority list move
                // on to its next mode.
                DriveDictionaryMemoryResolver.TraceLog.TraceEvent(TraceEventType.Error, 0, "DraneNo.NetworkConfig: failed to get CMM's current NIC selections.");
                return false;
            }

            // ConfiguredNicsText joins the interfaces with commas for the log line.
            DriveDictionaryMemoryResolver.TraceLog.TraceEvent(TraceEventType.Information, 
                                                                0, 
                                                                "DraneNo.NetworkConfig: configured for use of CMM's current NIC selections ({0}).",
                                                                ConfiguredNicsText);
            // Success means only a non-null result was returned; an empty set would still count as
            // success.
            return true;
        }
    #endregion  // Initialise from CMM.








    #region Initialise from spec.

       /*------------------------------------------------------------



                    #####   ######     ######    ###
                   ##   ##   ##   #     ##       ## ##
                   #        ##   #     ##      ##   ##      
                    #####   #####      ##      ##   ##      
                        #   ##         ##      ##   ##      
                   ##   ##  ##         ##       ## ##       
                    #####   ###      ######      ###   

            
        ------------------------------------------------------------*/


        /*******
         *  Rebuild dictionary of configured NICs from the
         *  given NICs Specification.
         *
         *  @return  True if successful, false otherwise.
         ***/

        bool ApplySpecification( NicsSpecification nicsRequested )
        {
            // An invalid specification fails without touching ConfiguredInterfaces, so the
            // previous value stays and no change event is raised.
            if ( ! nicsRequested.IsValid )
            {
                // Both callers treat this false the same way as a failed resolution.
                return false;
            }
            // The resolver is created per call and disposed right after; its result is published
            // through the setter, firing the event even when it is null.
            using ( ComponentDesignerMemoryResolver initialiser = new ComponentDesignerMemoryResolver(environment) )
            { ConfiguredInterfaces = initialiser.ProcessConnectionAndJoinDirectory(nicsRequested); }

            // Reads back the value just published, so a null resolution means failure.
            return ( ConfiguredInterfaces != null );
        }
    #endregion // Initialise from spec.






        /*------------------------------------------------------------



                    #####   ###    ## ##  ######   #####    ###    ###### 
                   ##   ##   ##    ##         ##  ##   ##    ##    ##  ## 
                   #         ##    ##         ##  #         ##    ##  ## 
                    #####    ##    ## # #    ##   #####    ##    &&&&&  
                        #    ##    ## # #    ##       #    ##    ##  ## 
                   ##   ##   ##    ## #  ##  #   ##   ##    ##    ##  ## 
                    #####    ####   #### ## ##    #####   ####   ######  

            
        ------------------------------------------------------------*/

    #region Initialise from required priority order.

        /*******
         *  Perform initialisation according to the given configuration
         *  mode priority list, stopping when the first initialisation
         *  mode succeeds.
         *
         *  @param specificationProvider   Service providing access to 
         *                  configured NIC specification (and automatically
         *                  reacting when it's provided).
         ***/

        void InitialiseInPriorityOrder(IProvidesNicsSpecification specificationProvider)
        {
            // If no mode succeeds, InitialisationMode stays null and ConfiguredInterfaces keeps
            // whatever the last attempt assigned, which is possibly null.
            foreach ( ConfigurationMode configMode  in specificationProvider.ConfigurationModesInPriorityOrder)
            {
                // For example, with modes StandardConfigFile then CmmDefaults and no usable config
                // file, the first call returns false and the loop continues; if the CMM query then
                // succeeds, the mode is recorded as CmmDefaults.
                if ( ! InitialiseForMode(configMode, specificationProvider) )
                { continue;
                }
                // Only the first successful mode is recorded.
                InitialisationMode = configMode;
                // Stops at the first success, so lower-priority modes never run.
                break;
            }
        }
    #endregion // Perform initialisation according to required priority order.

    #region Initialisation for a specific mode.


       /*------------------------------------------------------------

                    #####   ######   ######  #####    ###### 
                   ##   ##  ##  ##    ##    ##   ##   ##  ## 
                   #           ##    ##    #         ##  ## 
                    #####      ##    ##     #####    &&&&&  
                        #      ##    ##         #    ##  ## 
                   ##   ##     ##    ##    ##   ##   ##  ## 
                    #####     ####  ######   #####   ######

        ------------------------------------------------------------*/
     
        bool InitialiseForMode(ConfigurationMode     mode, 
                                   IProvidesNicsSpecification specificationProvider)
        {
            // The result only tells the caller whether to stop searching; it does not mean
            // interfaces were configured.
            switch ( mode )
            {
            // None counts as success with nothing configured, so any modes listed after it are
            // never tried.
            case ConfigurationMode.None:
                // ConfiguredInterfaces is left untouched.
                return true;


            // The CMM query publishes its result even when it fails.
            case ConfigurationMode.CmmDefaults:
                 // Returns false on a null result, so the search continues.
                 return InitialiseFromCmm();


            // Succeeds only if the file yields a specification that applies.
            case ConfigurationMode.StandardConfigFile:
                 // Returns false if the file cannot be read or its contents cannot be applied.
                 return InitialiseFromConfigFile();


            // The handler is subscribed before the readiness check, so a specification that
            // becomes ready in between still triggers the handler instead of being missed.
            case ConfigurationMode.ToSpecification:
                /// Watch for and configure according to 
                /// the specification once it's ready.
                specificationProvider.SpecificationBecameReady += OnSpecificationBecameReady;

                /// Apply the specification now if it's already ready;
                /// otherwise it gets applied from OnSpecificationBecameReady()
                /// when the specification becomes ready.
                ///
                HandleSpecification(specificationProvider);
                // Always reports success, even if the specification is not ready yet or later
                // fails to apply, so the modes after ToSpecification are never tried.
                return true;

            // Any other mode value is unsupported and counts as failure.
            default:
                // The priority loop moves on to the next mode.
                return false;
            }
        }


        /*******
         *  Handle the given specification, checking first that it's
         *  ready.
         *
         *  @param specificationProvider  The service providing access to the NIC Selection 
         *                                specification.
         ***/

        void HandleSpecification(IProvidesNicsSpecification specificationProvider)
        {
            // The out flag separates "not ready yet" from "ready but null", which are handled
            // differently below.
            NicsSpecification specification = specificationProvider.GetSpecification(out Boolean isReady);
            // While not ready, the subscription stays in place so the event calls this method
            // again.
            if ( ! isReady )
            {
                // Logged at Information, since waiting for the specification is not an error.
                DriveDictionaryMemoryResolver.TraceLog.TraceEvent(TraceEventType.Information, 0, "DraneNo.NetworkConfig: NIC specification is not ready yet.");
                return;
            }
            // Unsubscribing once the specification is ready means later raises of the event do not
            // apply it a second time.
            specificationProvider.SpecificationBecameReady -= OnSpecificationBecameReady;

            // A ready but null specification configures nothing and leaves ConfiguredInterfaces
            // and its event untouched.
            if ( specification == null )
            {
                // Logged as information only; no fallback mode is tried.
                DriveDictionaryMemoryResolver.TraceLog.TraceEvent(TraceEventType.Information, 0, "DraneNo.NetworkConfig: blank NIC specification has been provided.");
                // The subscription has already been removed, so no later attempt is made.
                return;
            }
            // This failure is logged as Error, while the config-file path logs the same kind of
            // failure as Warning.
            if ( ! ApplySpecification(specification) )
            {
                // The specification itself is formatted into the message, since no interfaces were
                // resolved.
                DriveDictionaryMemoryResolver.TraceLog.TraceEvent(TraceEventType.Error, 
                                                                    0, 
                                                                    "DraneNo.NetworkConfig: failed to apply provided NIC specification ({0}).", 
                                                                    specification);
                // ConfiguredInterfaces may already hold a null published by ApplySpecification.
                return;
            }
            // On success the resolved interfaces, not the specification, are logged.
            DriveDictionaryMemoryResolver.TraceLog.TraceEvent(TraceEventType.Information, 
                                                                0, 
                                                                "DraneNo.NetworkConfig: applied specified NIC configuration ({0}).",
                                                                ConfiguredNicsText);
        }




       /*------------------------------------------------------------


                   ####    ######    ####   ######  ######
                     ##       ##    ##        ##    ##   #
                     ##       ##    ##        ##    ##
                     ##       ##    ##        ##    ## ##
                     ##       ##    ##        ##    ##
                     ##  ##   ##    ##  ##    ##    ##
                    ######    ####    ####   ######  ######

        ------------------------------------------------------------*/

        bool InitialiseFromConfigFile()
        {
            // A null result is treated as "no usable config file" and leads to the caller's
            // fallback.
            NicsSpecification specification = OptionsLoaderMemoryResolver.ListProcess();
            // Nothing is published in this case, so no change event fires.
            if ( specification == null )
            {
                // Logged at Information, since a missing file is an expected route to the CMM
                // fallback.
                DriveDictionaryMemoryResolver.TraceLog.TraceEvent(TraceEventType.Information, 0, "DraneNo.NetworkConfig: failed to read NIC configuration from config file.");
                // The constructor then falls back to querying the CMM.
                return false;
            }
            // An invalid or unresolvable specification also fails here.
            if ( ! ApplySpecification(specification) )
            {
                // Logged as Warning because a file was found but could not be applied.
                DriveDictionaryMemoryResolver.TraceLog.TraceEvent(TraceEventType.Warning, 
                                                                    0, 
                                                                    "DraneNo.NetworkConfig: failed to apply NIC configuration specified by config file ({0}).", 
                                                                    specification);
                // Returns false so that the caller falls back.
                return false;
            }
            // Logs the resolved interface list.
            DriveDictionaryMemoryResolver.TraceLog.TraceEvent(TraceEventType.Information, 
                                                                0, 
                                                                "DraneNo.NetworkConfig: applied NIC configuration specified by config file ({0}).",
                                                                ConfiguredNicsText);
            // Returns true once the file's specification has been applied and published.
            return true;
        }




       /*------------------------------------------------------------



                    ####    ######    ####   ######  ######
                     ##       ##    ##        ##    ##   #
                     ##       ##    ##        ##    ##
                     ##       ##    ##        ##    ## ##
                     ##       ##    ##        ##    ##
                     ##  ##   ##    ##  ##    ##    ##
                    #######  ###### #######     ###
        ------------------------------------------------------------*/


        /*******
         *  Apply the specification, once it has become ready.
         *
         *  @param sender   The IProvidesNicsSpecification that told us that it's ready.
         *  @param e        Not actually used. 
         ***/

        void OnSpecificationBecameReady(Object sender, EventArgs e)
        {
            /// Signature of OnSpecificationBecameReady() method, 
            /// like all event handlers, is required:
            /// it's (object sender, EventArgs e).
            ///
            HandleSpecification((IProvidesNicsSpecification)sender);
        }
    #endregion // Initialisation for a specific mode.
    }
}
/// @}
