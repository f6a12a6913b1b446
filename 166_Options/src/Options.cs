/*
 * Holds the program's fixed feature switches as static get-only properties of one static class, so
 * code elsewhere branches on a product's capabilities by reading a flag. The static constructor
 * runs once, before the first read of any member, and is the only place these properties can be
 * assigned; after it finishes every value stays fixed for the life of the process. Any property it
 * does not assign keeps its default, false for the bools and zero for
 * NumberOfMeterColourBreakPoints, so the constructor's list is the whole set of enabled features.
 * HasMeterColourBreakPoints is the only computed member and reads NumberOfMeterColourBreakPoints
 * on each access. The namespace also declares an attribute type that takes a string.
 */
namespace Options
{
    /// <summary>
    /// Being static, the class can't be instantiated; callers read each switch straight from the
    /// type, so there is exactly one set of values per process.
    /// </summary>
    public static class Options
    {
        /// <summary>
        /// Every assignment here is a literal true or false and none reads another property, so the
        /// order of the lines has no effect and reordering them changes no switch. Adding a feature
        /// means declaring a get-only property below and setting it here, because a get-only static
        /// auto-property can be assigned only in its initializer or in this constructor.
        /// </summary>
        static Options()
        {
            // Of the eleven family properties this is the only one assigned, so IsBroadcastFamily,
            // IsOracleFamily and every other family flag read false.
            IsLiveFamily = true;
            // The file structure follows the family.
            HasLiveFileStructure = true;
            AlwaysShowKeyboardOnMainScreen = true;
            // UsesBroadcastDsp is never assigned, so the DSP choice comes out as live only:
            // UsesLiveDsp true and UsesBroadcastDsp false.
            UsesLiveDsp = true;
            HasDryPaths = true;
            HasPathNumMappedPaths = true;
            // The server makes an effects rack and a formatter for every path, and their slots and
            // formatters ask the snapshot filters for the rack and format sections.
            HasEffectsRack = true;
            HasSnapshottedPathFormat = true;
            HasTalkbackPaths = true;
            HasTalkbackInject = true;
            HasMuteSafe = true;
            HasSoloBussesAndChans = true;
            HasPathInsertMeters = true;
            CollatesAndSortsPathFlowDspWrites = true;
            HasMatrices = true;
            HasScreenQuery = true;
            HasSoloInPlace = true;
            HasSoloPriority = true;
            Has020SoundCard = true;
            HasDanteBrooklynOnSoundCard = true;
            MuteLocksProcessingOrder = true;
            SupportsInteropMode = true;
            HasToneGeneratorResetButton = true;
            CanLockToMadiOverBlacklight = true;
            SoloInPlaceFlashes = true;
            HasRoutingSpillAcrossDisparateArrangement = true;
            HasFunctionQuickLinks = true;
            HasLegacyRehearseModeNames = true;
            CanUseAlternativeInputChannelPathNumbering = true;
            // Redundancy is switched on for MADI alone; SupportsRedundantDsp,
            // SupportsRedundantNetworksForDsp, SupportsRedundantBlacklight and
            // SupportsBackupAudioServer are left unassigned and read false.
            SupportsRedundantMadi = true;
            // Lock status likewise is on for MADI, while SupportsBlacklightLockStatus stays false.
            SupportsMadiLockStatus = true;
            AssignerControlViewModelsHaveSurfaceIds = true;
            HasLiveOutputBlockDefaultFeedPoints = true;
            CanRouteUnequalSourceAndDestination = true;
            CanUnmakeAllRoutesToSubjects = true;
            CanUnmakeRoutesWhenSubjectHasMultipleComponents = true;
            CanUnmakeAllRoutesToSelectedResults = true;
            AllowsRoutesWithMismatchedAudioSampleRates = true;
            HasAutomationProtectFilter = true;
            HasSampleRateAgnosticProcessingCapabilities = true;
            HasSystemSampleRate = true;
            HasLightStrip = true;
            IgnoreQueryResultFlagsAllChildrenAreOnline = true;
            SupportsMidiFromMadiConnectors = true;
            HasTalkbackGroups = true;
            HasBusSendGainGrouping = true;
            UsesMouseVanishOnIdle = true;
            HasSignalSwitchers = true;

            UsesIpMidi = true;
            HasDawControl = true;

            HasFftOverlay = true;

            SupportsOscControl = true;
            HasVcaControl = true;
            HasAutomationRecallProtectMode = true;
            // AlwaysStoresProtectFilterSettingInShowfile is never assigned, so with this set the
            // protect filter setting in a showfile is optional rather than always stored.
            OptionallyStoresProtectFilterSettingInShowfile = true;

            HasPlusPackModels = true;

            HasAllowedDevicesListFeature = true;
            SupportsBlacklightPortModes = true;
            HasVariableSignalMeterScale = true;

            // Writing false gives the same value as leaving the property unassigned; it is the
            // only switch this constructor sets to false.
            HasGroupDebugging = false;
        }

        /// <summary>
        /// The family flags are independent bools, so nothing in the type stops two being true at
        /// once; which one is set rests entirely on the static constructor.
        /// </summary>
        public static bool IsBroadcastFamily { get; }
        public static bool IsLiveFamily { get; }
        public static bool IsDanteControllerFamily { get; }
        public static bool IsNetworkIoUpdaterFamily { get; }
        public static bool IsXlDeskFirmwareUpdaterFamily { get; }
        public static bool IsExercisesFamily { get; }
        public static bool IsGroupSnoopFamily { get; }
        public static bool IsDanteDotNetTestFamily { get; }
        public static bool IsDanteUpdateTestFamily { get; }
        public static bool IsControlRoomCoreFamily { get; }
        public static bool IsOracleFamily { get; }

        /// <summary>
        /// Switches that the shared message types read.
        /// </summary>
        public static bool IsInlineConsole { get; }
        /// <summary>
        /// Of the switches the shared message types read, only HasEffectsRack,
        /// HasSnapshottedPathFormat and HasPathNumMappedPaths are set true; IsInlineConsole,
        /// HasFunctionPersistentLinks, CrossfadeSingleDotLedRings and
        /// SupportsDistributedControlSurface keep false.
        /// </summary>
        public static bool HasEffectsRack { get; }
        public static bool HasFunctionPersistentLinks { get; }
        public static bool HasSnapshottedPathFormat { get; }
        public static bool HasPathNumMappedPaths { get; }
        public static bool CrossfadeSingleDotLedRings { get; }
        public static bool SupportsDistributedControlSurface { get; }

        /// <summary>
        /// Which product's folders and file names the program uses; at most one is true.
        /// </summary>
        public static bool HasLiveFileStructure { get; }
        /// <summary>
        /// None of these is assigned, so with HasLiveFileStructure the only true one the
        /// at-most-one rule holds; setting a second one in the constructor would break it with no
        /// compile-time error.
        /// </summary>
        public static bool HasBroadcastFileStructure { get; }
        public static bool HasDanteControllerFileStructure { get; }
        public static bool HasNetworkIoUpdaterFileStructure { get; }
        public static bool HasXlDeskFirmwareUpdaterFileStructure { get; }
        public static bool HasExercisesFileStructure { get; }
        public static bool HasGroupSnoopFileStructure { get; }
        public static bool HasDanteDotNetTestFileStructure { get; }

        public static bool AlwaysShowKeyboardOnMainScreen { get; }
        public static bool UsesMouseVanishOnIdle { get; }

        public static bool UsesLiveDsp { get; }

        public static bool UsesBroadcastDsp { get; }
        public static bool HasDeactivatablePathDsp { get; }
        public static bool HasDryPaths { get; }
        public static bool HasMixMinusPaths { get; }
        public static bool HasTrackBusPaths { get; }
        public static bool HasTalkbackPaths { get; }
        public static bool HasIdentPaths { get; }
        public static bool HasTonePaths { get; }
        public static bool HasTalkbackInject { get; }
        public static bool HasPathAutoMix { get; }
        public static bool HasMuteSafe { get; }
        public static bool HasNestedVcas { get; }
        public static bool HasSoloBussesAndChans { get; }
        public static bool HasAflPflBusPaths { get; }
        public static bool HasPathInsertMeters { get; }
        public static bool HasTimecodeFrameRateComparer { get; }
        public static bool CollatesAndSortsPathFlowDspWrites { get; }
        public static bool HasChannelPathInputReorder { get; }
        public static bool HasFormatAwareInputTrim { get; }
        public static bool HasFaderGroupingServoModeOption { get; }
        public static bool HasGroupLockoutOption { get; }
        public static bool HasVcaGroupAutoNullOption { get; }
        public static bool HasAdditiveFaderGroupModeOption { get; }
        public static bool HasMatrices { get; }
        public static bool HasScreenQuery { get; }
        public static bool HasFunctionPanelGroupEncoderPressLabels { get; }

        // Backstop PFL
        public static bool HasBackstopPfl { get; }

        public static bool SupportsRedundantDsp { get; }

        public static bool SupportsBackupAudioServer { get; }

        public static bool SupportsRedundantNetworksForDsp { get; }
        public static bool SupportsRedundantBlacklight { get; }
        public static bool SupportsRedundantMadi { get; }
        public static bool SupportsBlacklightLockStatus { get; }
        public static bool SupportsMadiLockStatus { get; }

        public static bool HasMonitorSection { get; }
        public static bool HasStudioMonitors { get; }

        public static bool HasSoloInPlace { get; }
        public static bool SoloInPlaceFlashes { get; }
        public static bool HasSoloPriority { get; }

        public static bool IsMeterBallisticAttackRateInstant { get; }

        public static bool MuteLocksProcessingOrder { get; }

        public static bool HasKvmCard { get; }
        public static bool Has020SoundCard { get; }
        /// <summary>
        /// Has020SoundCard is set while Has120SoundCard, HasD124Cards and HasKvmCard are not, so of
        /// these card types only the 020 card, with HasDanteBrooklynOnSoundCard, reads true.
        /// </summary>
        public static bool Has120SoundCard { get; }
        public static bool HasD124Cards { get; }
        public static bool HasDanteBrooklynOnSoundCard { get; }
        public static bool CanConfigureZenleLinClockingOverBlacklight { get; }

        public static bool SupportsSurfaceHibernation { get; }

        public static bool HasOcpSyncSource { get; }

        public static bool CanLockToMadiOverBlacklight { get; }

        public static bool SupportsInteropMode { get; }

        public static bool HasToneGeneratorResetButton { get; }

        public static bool HasProductionAutomation { get; }
        public static bool HasAfvControl { get; }

        public static bool HasAutomationProtectFilter { get; }

        public static bool PathEqUsesLowSampleRateBiquadCoeffCalculator { get; }

        public static bool HasRoutingSpillAcrossDisparateArrangement { get; }

        public static bool HasFunctionQuickLinks { get; }

        /// <summary>
        /// Not assigned in the constructor, so it is zero and HasMeterColourBreakPoints reads
        /// false; setting it to 3, for example, would make that property true.
        /// </summary>
        public static int NumberOfMeterColourBreakPoints { get; }
        /// <summary>
        /// Computed on each read rather than stored, so it always agrees with the count; any
        /// positive count gives true, while zero or a negative count gives false.
        /// </summary>
        public static bool HasMeterColourBreakPoints => (NumberOfMeterColourBreakPoints > 0);

        public static bool HasLoudnessMeters { get; }

        public static bool HasChannelNameOptionSetting { get; }

        public static bool HasLabellingSystemIntegration { get; }

        public static bool SupportsMovablePathProcessing { get; }

        public static bool HasLegacyRehearseModeNames { get; }
        public static bool HasPerRecorderRehearseMode { get; }
        public static bool HasGlobalRecordReturnInSwitching { get; }

        public static bool CanUseAlternativeInputChannelPathNumbering { get; }

        public static bool HasOfflineIoIndication { get; }

        public static bool AssignerControlViewModelsHaveSurfaceIds { get; }

        public static bool VcasAlwaysEnabled { get; }

        public static bool HasLiveOutputBlockDefaultFeedPoints { get; }

        public static bool CanRouteUnequalSourceAndDestination { get; }

        public static bool HasPathLayerLock { get; }

        public static bool CanUnmakeAllRoutesToSubjects { get; }

        public static bool CanUnmakeRoutesWhenSubjectHasMultipleComponents { get; }
        public static bool CanUnmakeAllRoutesToSelectedResults { get; }

        public static bool AllowsRoutesWithMismatchedAudioSampleRates { get; }

        public static bool HasGroupingModeAwareRouting { get; }

        public static bool HasTransmissionModes { get; }

        public static bool HasPathLive { get; }

        public static bool SupportsDspPsuStatusMessages { get; }

        public static bool HasSampleRateAgnosticProcessingCapabilities { get; }

        public static bool HasDawControl { get; }

        public static bool HasSystemSampleRate { get; }

        public static bool HasGroupDebugging { get; }

        /// <summary>
        /// SupportsTopSpeakers, SupportsSideSpeakers and SupportsWideSpeakers are all unassigned
        /// and read false.
        /// </summary>
        public static bool SupportsTopSpeakers { get; }

        public static bool SupportsSideSpeakers { get; }

        public static bool SupportsWideSpeakers { get; }

        public static bool HasLightStrip { get; }

        public static bool IgnoreQueryResultFlagsAllChildrenAreOnline { get; }

        public static bool HasSeparateChannelViews { get; }

        public static bool HasSeparateSetupMenu { get; }

        public static bool UsesIpMidi { get; }

        public static bool SupportsTcm { get; }

        public static bool SupportsSolraLorSnapshotFiles { get; }

        public static bool SupportsMidiFromMadiConnectors { get; }

        public static bool SupportsDynamicAutomation { get; }

        public static bool HasSignalSwitchers { get; }

        public static bool HasFftOverlay { get; }

        public static bool SupportsThetaPan { get; }

        /// <summary>
        /// AlwaysStores and OptionallyStores are separate flags with no check between them; the
        /// constructor sets only the optional one.
        /// </summary>
        public static bool AlwaysStoresProtectFilterSettingInShowfile { get; }
        public static bool OptionallyStoresProtectFilterSettingInShowfile { get; }

        public static bool HasMsDecode { get; }

        public static bool HasTalkbackGroups { get; }

        public static bool IsATestHarness { get; }

        public static bool HasInputTone { get; }

        public static bool HasBusSendGainGrouping { get; }

        public static bool HasBackfeedBusControl { get; }

        public static bool SupportsOscControl { get; }

        public static bool HasStudioIntegrationNic { get; }

        public static bool HasPathEvents { get; }

        public static bool HasHighResolutionFaders { get; }

        public static bool HasVcaControl { get; }

        public static bool SupportsLgxDisplay { get; }

        public static bool HasQuickLoadShowfiles { get; }

        public static bool SupportsMeterBridge { get; }

        public static bool ApplicationDataStoredPerUser { get; }

        public static bool SingleDecimalPlaceGainDisplay { get; }

        public static bool PluginMatchingTextValueDisplay { get; }

        public static bool ConstantUnitsFrequencyDisplay { get; }

        public static bool HasOptionalFxLoop { get; }

        public static bool HasAutomationRecallProtectMode { get; }

        public static bool UsesRawTouchInput { get; }

        public static bool SupportsTileScreenSaver { get; }

        public static bool HasPlusPackModels { get; }

        public static bool HasAllowedDevicesListFeature { get; }
        public static bool SupportsBlacklightPortModes { get; }

        public static bool SupportsPrirora12Tile { get; }

        public static bool SupportsSnmpOnDesktop { get; }
        public static bool SnmpShowsAllDanteDevices { get; }

        public static bool SingleValueTextPanDisplay { get; }

        /// <summary>
        /// Set true in the constructor, while the display switches just above,
        /// SingleDecimalPlaceGainDisplay, PluginMatchingTextValueDisplay,
        /// ConstantUnitsFrequencyDisplay and SingleValueTextPanDisplay, all keep false.
        /// </summary>
        public static bool HasVariableSignalMeterScale { get; }
    }

    /// <summary>
    /// Carries no AttributeUsage, so the System.Attribute defaults apply: it may be placed on any
    /// target, at most once per target, and is inherited.
    /// </summary>
    class AssemblyInfoAttribute : System.Attribute
    {
        /// <summary>
        /// The string argument is accepted and dropped, since no field or property keeps it, so an
        /// instance obtained through reflection carries no text.
        /// </summary>
        public AssemblyInfoAttribute(string str)
        {
        }
    }
}
