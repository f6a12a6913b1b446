namespace PRIRORA.NetworkTypes.AccessControlArgs
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;


    /// <summary>
    /// The AccessControlFeatures class currently provide details about the Access Control levels supported by V7 Native
    /// It provides a list of features that may be controlled by a lower privileged account
    /// It also provides list of all accounts and their default features
    /// and a list of all access control levels with all of their features available enabled
    /// </summary>
    public sealed class AccessControlFeatures
    {
        /// <summary>
        /// Admin user level string.
        /// </summary>
        public const string Admin = "Admin";

        /// <summary>
        /// Default access level user string.
        /// </summary>
        public const string Default = "Default";
        
        /// <summary>
        /// Senior Operator user level string.
        /// </summary>
        public const string SeniorOperator = "Senior Operator";

        /// <summary>
        /// Operator access level user string.
        /// </summary>
        public const string Operator = "Operator";

        /// <summary>
        /// Maps each feature to its display name. Name lookups compare these strings ordinally, so
        /// renaming one breaks callers that still pass the old text.
        /// </summary>
        private static readonly IDictionary<AccessControlledFeature, string> s_allAccessControllableFeatures;

        /// <summary>
        /// Display order. GetProductFeatureList walks this array, so a feature left out here is
        /// never found by name. A feature listed here but missing from
        /// s_allAccessControllableFeatures throws KeyNotFoundException.
        /// </summary>
        private static readonly AccessControlledFeature[] s_featureOrder;

        /// <summary>
        /// The field initializer runs before the static constructor, which then fills in every enum
        /// value as false.
        /// </summary>
        private static readonly Dictionary<AccessControlledFeature, bool> s_allAccessControlFeaturesDisabled = new Dictionary<AccessControlledFeature, bool>();

        private static readonly Dictionary<AccessControlledFeature, bool> s_adminLevelFeatures;

        private static readonly Dictionary<AccessControlledFeature, bool> s_defaultLevelFeatures;

        private static readonly Dictionary<AccessControlledFeature, bool> s_seniorOperatorLevelFeatures;

        private static readonly Dictionary<AccessControlledFeature, bool> s_operatorLevelFeatures;

        /// <summary>
        /// Gets Admin access level account unique ID.
        /// </summary>
        public static Guid AdminId => new Guid("{bea1966b-158f-479d-a43b-db8d3591e117}");

        /// <summary>
        /// Gets Default access level account unique ID.
        /// </summary>
        public static Guid DefaultId => new Guid("{fe36f32d-98be-4141-8fef-cc664901bdde}");

        /// <summary>
        /// Gets the list of controlled accessible features and their allowed status for the account requested.
        /// </summary> 
        /// <param name="accessName">Name of accessline.<see cref="string"/>PnP security and engine entity.</param>
        /// <returns>Dictionary of features and state for the user account requested.</returns>
        [SuppressMessage( "Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Enum.TryParse``1(System.String,System.Boolean,``0@)" )]
        public static IDictionary<AccessControlledFeature, bool> GetAccessLevelFeatures( string accessName )
        {
            // The switch is ordinal and case-sensitive. Null or unknown names get the all-disabled
            // map. The maps returned are the shared static instances, so a change made through one
            // is seen by every later caller. Admin and Default share one instance, and Operator
            // and unknown names share another.
            switch ( accessName )
            {
                case Admin:
                    return s_adminLevelFeatures;

                case Default:
                    return s_defaultLevelFeatures;

                case SeniorOperator:
                    return s_seniorOperatorLevelFeatures;

                case Operator:
                    return s_operatorLevelFeatures;

                default:
                    return s_allAccessControlFeaturesDisabled;
            }
        }

        /// <summary>
        /// Gets AllAccessLevelFeatures.
        /// </summary>
        public static IDictionary<AccessControlledFeature, bool> AllAccessLevelFeatures => s_allAccessControlFeaturesDisabled;

        /// <summary>
        /// Gets the product controllable feature enums and associated strings (name) and ordered according to display
        /// order.
        /// </summary>
        /// <returns>
        /// controllable feature <see cref="IDictionary"/>dictionary.
        /// </returns>
        public static IDictionary<AccessControlledFeature, string> GetProductFeatureList()
        {
            // A new dictionary is built on every call, keyed in s_featureOrder order. Dictionary's
            // contract does not promise enumeration order.
            return s_featureOrder.ToDictionary( feature => feature, feature => s_allAccessControllableFeatures[feature] );
        }

        /// <summary>
        /// Gets the feature enum for the matching controlled feature string.
        /// </summary>
        /// <param name="feature">
        /// Name of feature.<see cref="string"/>
        /// </param>
        /// <param name="accessControlledFeature">
        /// Controlled Feature.<see cref="AccessControlledFeature"/>
        /// </param>
        /// <returns>
        /// A value indicating whether found or not.<see cref="bool"/>
        /// </returns>
        public static bool GetAccessControlledFeature( string feature, out AccessControlledFeature accessControlledFeature )
        {
            // When no match is found, the out value stays ConfigLoadExport. Only the return value
            // tells whether a feature was found.
            accessControlledFeature = AccessControlledFeature.ConfigLoadExport;

            foreach ( var pair in GetProductFeatureList() )
            {
                // The match is exact and ordinal against the display names. Each call rebuilds the
                // list and scans it linearly.
                if ( !pair.Value.Equals( feature, StringComparison.Ordinal ) ) 
                    continue;

                accessControlledFeature = pair.Key;
                return true;
            }

            return false;
        }


        /// <summary>
        /// Every map below is built once, per AppDomain, before the first use of this class.
        /// </summary>
        static AccessControlFeatures()
        {
            // matching names required for PnP display
            // IMPORTANT: this list is linked to the enum list - Do NOT reorder. new features should be added to the addendum only!
            // Where appropriate the legend description is maintained for backward compatibility, but it invariably provides 100% clarity
            s_allAccessControllableFeatures = new Dictionary<AccessControlledFeature, string>()
                {
                    { AccessControlledFeature.ConfigLoadExport, "Config Import/Export" },
                    { AccessControlledFeature.ConsoleConfiguration, "Console Configuration" },
                    { AccessControlledFeature.EventManager, "Event Manager" },
                    { AccessControlledFeature.IoManagement, "IO Management" },
                    { AccessControlledFeature.IoSetup, "IO Setup" },
                    { AccessControlledFeature.LoadWithoutExternalRoutes, "Load Without External Routes" },
                    { AccessControlledFeature.LoadWithOwnershipOverride, "Load With Ownership Override" },
                    { AccessControlledFeature.MeterBridgeConfig, "Meter Bridge Config" },
                    { AccessControlledFeature.MonitorSetup, "Monitoring" },
                    { AccessControlledFeature.OptionsDanteDomainManagerConfig, "Options - Dante Domain Manager Config" },
                    { AccessControlledFeature.OptionsDormantSurfaceModeConfig, "Options - Dormant Surface Mode Config" },
                    { AccessControlledFeature.OptionsIOCardConfig, "Options - T-Engine I/O Config" },
                    { AccessControlledFeature.OptionsNetworkIpSetup, "Service - Network IP Setup" },
                    { AccessControlledFeature.OptionsPa, "Options - PA" },
                    { AccessControlledFeature.PatchRouting, "Patch Manager" },
                    { AccessControlledFeature.PowerOff, "Power Off" },
                    { AccessControlledFeature.RemoteWithoutDiscoverySettings, "Options - Remote without discovery settings" },
                    { AccessControlledFeature.RoutingAccess, "Routing Access" },
                    { AccessControlledFeature.RoutingPhysicalView, "Routing Physical View" },
                    { AccessControlledFeature.ServicePages, "Service Pages" },
                    { AccessControlledFeature.SystemTime, "System Time Update" },
                    { AccessControlledFeature.SystemModelId, "System - Console Model" },
                    { AccessControlledFeature.SystemSampleRate, "System - Sample Rate" },
                    { AccessControlledFeature.TemplateManagerMode, "Template Manager Mode" },
                    { AccessControlledFeature.EventFileManager, "Event File Manager" },
                    { AccessControlledFeature.OptionsSurfaceControlModeConfig, "Options - Surface Control Mode" },
                    { AccessControlledFeature.OptionsEngineOnlineConfig, "Options - T-Engine Online" },
                    { AccessControlledFeature.PresetsFileManagement, "Presets File Management" },
                    { AccessControlledFeature.Showfiles, "Showfiles" },
                    { AccessControlledFeature.OptionsNdiConfig, "Options - NDI Config" }
                };

            // this is for display order on the UI - it does need to match everywhere you'll look.
            s_featureOrder = new[]
                             {
                                 // All on FPP
                                 AccessControlledFeature.TemplateManagerMode,
                                 AccessControlledFeature.RoutingPhysicalView,
                                 AccessControlledFeature.RoutingAccess,
                                 AccessControlledFeature.SystemTime,
                                 AccessControlledFeature.OptionsNetworkIpSetup,
                                 AccessControlledFeature.OptionsSurfaceControlModeConfig,
                                 AccessControlledFeature.RemoteWithoutDiscoverySettings,
                                 AccessControlledFeature.OptionsDormantSurfaceModeConfig,
                                 AccessControlledFeature.OptionsEngineOnlineConfig,

                                 // All on Config
                                 AccessControlledFeature.OptionsIOCardConfig,
                                 AccessControlledFeature.ConsoleConfiguration,
                                 AccessControlledFeature.IoSetup,
                                 AccessControlledFeature.IoManagement,
                                 AccessControlledFeature.ConfigLoadExport,
                                 AccessControlledFeature.OptionsPa,
                                 AccessControlledFeature.ServicePages,
                                 AccessControlledFeature.PowerOff,

                                 // All on Operation
                                 AccessControlledFeature.EventManager,
                                 AccessControlledFeature.EventFileManager,
                                 AccessControlledFeature.MeterBridgeConfig,
                                 AccessControlledFeature.MonitorSetup,
                                 AccessControlledFeature.Showfiles,
                                 AccessControlledFeature.LoadWithoutExternalRoutes,
                                 AccessControlledFeature.LoadWithOwnershipOverride,
                                 AccessControlledFeature.PatchRouting,
                                 AccessControlledFeature.PresetsFileManagement,
                                 AccessControlledFeature.OptionsDanteDomainManagerConfig,
                                 AccessControlledFeature.OptionsNdiConfig,

                                 // More FPP
                                 AccessControlledFeature.SystemModelId,
                                 AccessControlledFeature.SystemSampleRate,
                             };
            
            // Senior Operator lists explicit values for 30 features and enables six of them. An
            // enum value added later but not listed here is absent from this map.
            s_seniorOperatorLevelFeatures = new Dictionary<AccessControlledFeature, bool>()
            {
                { AccessControlledFeature.TemplateManagerMode, false },
                { AccessControlledFeature.RoutingPhysicalView, false },
                { AccessControlledFeature.RoutingAccess, true },
                { AccessControlledFeature.SystemTime, false },
                { AccessControlledFeature.OptionsNetworkIpSetup, false },
                { AccessControlledFeature.RemoteWithoutDiscoverySettings, false },
                { AccessControlledFeature.OptionsDormantSurfaceModeConfig, false },

                { AccessControlledFeature.ConsoleConfiguration, true },
                { AccessControlledFeature.IoManagement, false },
                { AccessControlledFeature.ConfigLoadExport, false },
                { AccessControlledFeature.OptionsPa, false },
                { AccessControlledFeature.ServicePages, false },

                { AccessControlledFeature.EventManager, false },
                { AccessControlledFeature.EventFileManager, false },
                { AccessControlledFeature.MeterBridgeConfig, false },
                { AccessControlledFeature.MonitorSetup, false },
                { AccessControlledFeature.LoadWithoutExternalRoutes, true },
                { AccessControlledFeature.LoadWithOwnershipOverride, true },
                { AccessControlledFeature.PatchRouting, false },
                { AccessControlledFeature.OptionsDanteDomainManagerConfig, false },

                { AccessControlledFeature.IoSetup, false },
                { AccessControlledFeature.PowerOff, false },
                { AccessControlledFeature.OptionsIOCardConfig, false },
                { AccessControlledFeature.SystemModelId, false },
                { AccessControlledFeature.SystemSampleRate, false },

                { AccessControlledFeature.OptionsSurfaceControlModeConfig, false },
                { AccessControlledFeature.OptionsEngineOnlineConfig, false },
                { AccessControlledFeature.PresetsFileManagement, true },
                { AccessControlledFeature.Showfiles, true },
                { AccessControlledFeature.OptionsNdiConfig, false },
            };

            // Admin is built from Enum.GetValues, so it covers every enum value, including any
            // that lack a display name.
            s_adminLevelFeatures = new Dictionary<AccessControlledFeature, bool>();

            // to ensure all features are controlled we setup the dictionaries below with the features we're aware of
            foreach ( var item in Enum.GetValues( typeof( AccessControlledFeature ) ) )
            {
                // the default state is false - applies to all except lowest user level
                s_allAccessControlFeaturesDisabled.Add( ( AccessControlledFeature )item, false );

                // admin and default have all enabled
                s_adminLevelFeatures.Add( ( AccessControlledFeature )item, true );
            }

            // Default is the same instance as Admin, not a copy.
            s_defaultLevelFeatures = s_adminLevelFeatures;

            // User has all set to disabled
            s_operatorLevelFeatures = s_allAccessControlFeaturesDisabled;
        }
    }
}
