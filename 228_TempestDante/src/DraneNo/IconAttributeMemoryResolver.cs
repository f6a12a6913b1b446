/*
 * Connects every imported DraneNoEnvironment to the current set of configured interfaces, and
 * reconnects whenever that set changes. Connecting happens once MEF reports that imports are
 * satisfied, and again on each ConfiguredInterfacesChanged. Each time, any previous connector is
 * first disabled and every environment released; then every environment is prepared and a new
 * connector is built and rebuilt. CheckStreamAndJoinDirectory performs only the teardown half.
 * SymbolSiteMemoryResolver is a Shared export that holds the browser, the index allocator and the
 * name-change announcer, and it is handed to the connector as a whole.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DraneNo;
using PRIRORA.UtilsLib.Composition;


namespace DraneNo
{
/*
 *  Bootstrap component connecting the environments to the configured NICs. 
 ***/

   [Export(typeof(IServerBootstrapComponent))]
sealed class IconAttributeMemoryResolver : IPartImportsSatisfiedNotification,
                                     IServerBootstrapComponent
{
    /// <summary>
    /// Passed unchanged to each new connector.
    /// </summary>
    readonly   SymbolSiteMemoryResolver                 browsingResources;
    /// <summary>
    /// Consulted before every connect and passed to each new connector; its change event triggers
    /// reconnection.
    /// </summary>
    readonly   PRIRORA.DraneNo.NetworkConfig.IProvidesConfiguredInterfaces configuredInterfacesProvider;
    /// <summary>
    /// Fixed at construction; the same environments are prepared and released on every cycle.
    /// </summary>
    readonly   DraneNoEnvironment[]                environments;
    /// <summary>
    /// Null until the first successful connect; a non-null value is what makes ConnectEnvironments
    /// disable and release before reconnecting.
    /// </summary>
    AddinEventArgsMemoryResolver environmentsConnector = null;





    
    /*------------------------------------------------------------



                 ####    ######   ##   ##  ######   ####### 
                  ##     ##  ##   ##   ##   ##  ##  ##   ## 
                  ##     ##  ##   ##   ##   ##  ##  ##   ## 
                  ##     #####    ##   ##   #####   ####### 
                  ##     ####     ##   ##   ####    ##   ## 
                  ##  #  ## ##    ##   ##   ## ##   ##   ## 
                 ####### ##  ##    #####   ##  ##  ##   ## 
 
        
        ------------------------------------------------------------*/

    [ImportingConstructor]
    IconAttributeMemoryResolver([ImportMany] IEnumerable<DraneNoEnvironment>  envVarsEnumerable,
                         SymbolSiteMemoryResolver                          browseProvider,
                         PRIRORA.DraneNo.NetworkConfig.IProvidesConfiguredInterfaces  configuredInterfacesProvider)
    {
        // Kept for ListConnection, which receives it on every connect.
        browsingResources = browseProvider;
        // Stored before subscribing below, because the handler calls back into
        // ConnectEnvironments, which uses this field.
        this.configuredInterfacesProvider = configuredInterfacesProvider;
        // ToArray copies the imported sequence once, so later cycles iterate a fixed set instead
        // of re-enumerating the import.
        environments    = System.Linq.Enumerable.ToArray<DraneNoEnvironment>(envVarsEnumerable);

        // Subscribed in the constructor, so a change raised before OnImportsSatisfied would
        // already call ConnectEnvironments.
        configuredInterfacesProvider.ConfiguredInterfacesChanged += OnConfiguredInterfacesChanged;
    }




    /*------------------------------------------------------------



                   #####  ###### ##       ##    ## #######   #####
                  ##   ##   ##   ##       ##    ## ##       ##   ##
                  #####     ##   ##       ##    ## ####     #####
                     ##     ##   ##  ##   ##    ## ##          ##
                  #####     ##   ##  ##   ########## #####  #####
                  ##        ##   ##       ##    ## ##       ##
                  #         ##   ##       ##    ## ####### #

        
        ------------------------------------------------------------*/

    /*******
     *  Called by the MEF after it's assembled us.
     ***/

    void IPartImportsSatisfiedNotification.OnImportsSatisfied()
    {
        // First connect attempt; it does nothing if the provider is still waiting for its
        // specification.
        ConnectEnvironments();
    }

    /// <summary>
    /// Matches the EventHandler signature; the sender and arguments are not used.
    /// </summary>
    void OnConfiguredInterfacesChanged(Object sender, EventArgs eventArgs)
    {
        // Each change triggers a full teardown and rebuild, not an incremental update.
        ConnectEnvironments();
    }
    
    /// <summary>
    /// Runs once at composition and again on every change event, so it must cope with both a first
    /// call and repeated calls.
    /// </summary>
    void        ConnectEnvironments()
    {
        // While the specification is pending nothing is connected; a later
        // ConfiguredInterfacesChanged brings control back here.
        if ( PRIRORA.DraneNo.NetworkConfig.ProvidesConfiguredInterfacesExtensions.IsStillWaitingForSpecification(configuredInterfacesProvider))
        {
            // Any existing connector is left in place.
            return;
        }

        /// Connect the DraneNoEnvironment instances to the configured NIC set.
        ///
        if ( environmentsConnector != null )
        {
            // The old connector is disabled before the environments are released.
            environmentsConnector.DisableRegistry();
            // Releases run only when a connector existed, so the first connect skips this step.
            ReleaseEnvironments();
        }
        // Every environment is prepared before the connector is built, even if ListConnection then
        // returns null.
        PrepareEnvironments();
        // Each call replaces the connector reference. An earlier connector is disabled and its
        // environments released above before being replaced.
        environmentsConnector = AddinEventArgsMemoryResolver.ListConnection(browsingResources,
                                                            configuredInterfacesProvider,
                                                            environments);
        // A null result leaves no connector to rebuild, and the next call then skips the
        // disable-and-release step.
        if ( environmentsConnector != null )
        {
            // Only a freshly created connector is rebuilt here.
            environmentsConnector.RebuildControl();
        }
    }


    /// <summary>
    /// Tears down without reconnecting; the connector reference is kept, so a later
    /// ConnectEnvironments will disable it and release the environments again.
    /// </summary>
    public void CheckStreamAndJoinDirectory()
    {
        // The environments are released below even when no connector exists.
        if (environmentsConnector != null)
        {
            // The connector is disabled before the environments are released, in the same order as
            // in ConnectEnvironments.
            environmentsConnector.DisableRegistry();
        }
        // Runs unconditionally, unlike the release inside ConnectEnvironments.
        ReleaseEnvironments();
    }

    /// <summary>
    /// Called before each new connector is built.
    /// </summary>
    void        PrepareEnvironments()
    {
        // Iterates the array copied in the constructor.
        foreach ( DraneNoEnvironment      environment in environments)
        {
           // Called once per environment on every connect cycle.
           environment.CheckAddin();
        }
    }
    /// <summary>
    /// Called when a connector is torn down.
    /// </summary>
    void        ReleaseEnvironments()
    {
        // Covers the same environments that PrepareEnvironments prepared.
        foreach ( DraneNoEnvironment      environment in environments)
        {
           // Called once per environment during every teardown.
           environment.SaveView();
        }
    }
}


    /*!
     *  @brief  Providers of browser frontend services for the browsing environments.
     *
     *  Provides facilities for other classes in this assembly to access
     *  a set of values that are specific to the single browsing environment
     *  that was imported into the MEF container in which we've been created.
     *
     *  @cond CLASS_INVISIBLE_TO_DOXYGEN
     *
     *  invariants: None.
     *
     *  Limitations: None known.
     *  @endcond
     */
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    sealed class SymbolSiteMemoryResolver
    {
        /// <summary>
        /// Only the Browser is kept from the provider; it is exposed through CopyResource.
        /// </summary>
        readonly Browser                                    browsingFrontend;

        /// <summary>
        /// Exposed through CheckPath.
        /// </summary>
        readonly BrowsedDeviceIndexAllocator                indexAllocator;      /// Index allocator for this browsing environment.

        /// <summary>
        /// Exposed through ExtractComponent.
        /// </summary>
        readonly PRIRORA.DraneNo.Browsing.BrowsedDevicesNameChangesAnnouncer
                                                     nameChangeHandler;   /// Handler for device/channel name-change information
                                                                                       /// processed by this browsing environment.

        /*------------------------------------------------------------



                 ####  ##   ## ####### ##   ##  ######     ## ##
                  ##   ###  ## ##   ## ##  ##   ##  ##   ##   ##
                  ##   #### ## ##   ## ##  ##   ##  ##  ##
                  ##   ## #### ####### #####    ##  ##  ##
                  ##   ##  ### ##   ## ##  ##   ##  ##  ##   ##
                  ##   ##   ## ##   ## ##   ##  ##  ##   ##   ##
                 #### ##    # ####### ####  #### ##    ## ## 
        
        ------------------------------------------------------------*/

        [ImportingConstructor]
        SymbolSiteMemoryResolver( IProvidesBrowser                      browseProvider,
                           BrowsedDeviceIndexAllocator                 indexAllocator,
                           PRIRORA.DraneNo.Browsing.BrowsedDevicesNameChangesAnnouncer handler
                         ) 
        {
            // The Browser is read once here, so a browser the provider exposes later is not picked
            // up.
            this.browsingFrontend   = browseProvider.Browser;
            // Stored as given and exposed through CheckPath.
            this.indexAllocator = indexAllocator;
            // Stored as given and exposed through ExtractComponent.
            nameChangeHandler = handler;
        }



        /*------------------------------------------------------------



                 ####    ####    ####  #####    ####  #######  ####
                  ##    ##  ##  ##     ##  ##    ##   ##      ##  ##
                  ##    ##      ##     ##  ##    ##   ##      ##
                  ##    ##      ##     ##  ##    ##   #####    ####
                  ##    ##      ##     #####     ##   ##          ##
                  ##    ##  ##  ##  ## ##        ##   ##      ##  ##
                 ####    ####    ####  ##       ####  #######  ####

        
        ------------------------------------------------------------*/


        /*******
         *  @return   The value of member browsingFrontend.
         ***/

        public Browser      CopyResource       => browsingFrontend;


        /*******
         *  @return  The value of member indexAllocator.
         ***/

        public BrowsedDeviceIndexAllocator CheckPath       => indexAllocator;

        /*******
         *  @return  The value of member nameChangeHandler. 
         ***/

        public PRIRORA.DraneNo.Browsing.BrowsedDevicesNameChangesAnnouncer    ExtractComponent     => nameChangeHandler;
    }
}
