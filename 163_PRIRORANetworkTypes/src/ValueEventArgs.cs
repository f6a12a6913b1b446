using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Base of every value carried between the assigner, the surfaces and the servers. The
    /// ProtoInclude numbers are the protobuf-net wire tags of the subtypes, so a number must never
    /// be changed or reused; a new subtype takes the next free one. Subtypes declared in other
    /// assemblies register through AddKnownTypes (DataContract) and the protobuf type model.
    /// </summary>
    [ProtoContract]
    [DataContract]
    [KnownType("GetKnownTypes")]
    [ProtoInclude(100, typeof(AccessControlArgs.AccessControlLevelEventArgs))]
    [ProtoInclude(101, typeof(AccessControlArgs.AccessLevelDescriptorsEventArgs))]
    [ProtoInclude(102, typeof(AccessControlArgs.ActiveAccessControlLevelEventArgs))]
    [ProtoInclude(103, typeof(AccessControlArgs.CurrentAccessLevelEventArgs))]
    [ProtoInclude(104, typeof(AccessControlArgs.GetCurrentAccessLevelDescriptorsEventArgs))]
    [ProtoInclude(105, typeof(AccessControlArgs.GuidEventArgs))]
    [ProtoInclude(106, typeof(AdapterConnectionStatusLedValueEventArgs))]
    [ProtoInclude(107, typeof(AdaptersConnectionStatusListValueEventArgs))]
    [ProtoInclude(108, typeof(AppNetworkModeValueEventArgs))]
    [ProtoInclude(109, typeof(ApplicationViewControllerArgs.ApplicationViewAnchorChannelViewValueEventArgs))]
    [ProtoInclude(110, typeof(ApplicationViewControllerArgs.ApplicationViewDisplayListValueEventArgs))]
    [ProtoInclude(111, typeof(ApplicationViewControllerArgs.ApplicationViewSelectListValueEventArgs))]
    [ProtoInclude(112, typeof(ApplicationViewControllerArgs.ApplicationViewValueEventArgs))]
    [ProtoInclude(113, typeof(AutomationDisplayValueEventArgs))]
    [ProtoInclude(114, typeof(AutomationReleaseValueEventArgs))]
    [ProtoInclude(115, typeof(AutomationReplayValueEventArgs))]
    [ProtoInclude(116, typeof(AutomationWriteValueEventArgs))]
    [ProtoInclude(117, typeof(AvailableEffectsRackBlocksValueEventArgs))]
    [ProtoInclude(118, typeof(BankCopyContainerValueEventArgs))]
    [ProtoInclude(119, typeof(BoolListValueEventArgs))]
    [ProtoInclude(120, typeof(BoolValueEventArgs))]
    [ProtoInclude(121, typeof(BusFeedCopyBatchParamsValueEventArgs))]
    [ProtoInclude(122, typeof(ChannelCopyBatchCmdAssignerArgs))]
    [ProtoInclude(123, typeof(ChannelCopyCmdAssignerArgs))]
    [ProtoInclude(124, typeof(ChannelCopyParamsValueEventArgs))]
    [ProtoInclude(125, typeof(CommandDetailsValueEventArgs))]
    [ProtoInclude(126, typeof(ConnectionDataValueEventArgs))]
    [ProtoInclude(127, typeof(Connectivity.ServerToClientSlotAssignmentValueEventArgs))]
    [ProtoInclude(128, typeof(ConsoleConfigPathInfoListEventArgs))]
    [ProtoInclude(129, typeof(CrawlerFunctionIdSelectionValueEventArgs))]
    [ProtoInclude(130, typeof(CrawlerInputValueEventArgs))]
    [ProtoInclude(131, typeof(CrawlerSaveStateValueEventArgs))]
    [ProtoInclude(132, typeof(CrawlerSelectionValueEventArgs))]
    [ProtoInclude(133, typeof(CrossfadeFilterValueEventArgs))]
    [ProtoInclude(134, typeof(CueValueEventArgs))]
    [ProtoInclude(135, typeof(DataBackup.BackupDataProgressValueEventArgs))]
    [ProtoInclude(136, typeof(DataBackup.BackupDataRequestValueEventArgs))]
    [ProtoInclude(137, typeof(DateTimeEventArgs))]
    [ProtoInclude(138, typeof(DawLedRingValueEventArgs))]
    [ProtoInclude(139, typeof(DawStereoMeterValueEventArgs))]
    [ProtoInclude(140, typeof(DeltaValueEventArgs))]
    [ProtoInclude(141, typeof(DoubleListValueEventArgs))]
    [ProtoInclude(142, typeof(DrawEQStateValueEventArgs))]
    [ProtoInclude(143, typeof(DriveSpaceInfoValueEventArgs))]
    [ProtoInclude(144, typeof(EQCurveDataValueEventArgs))]
    [ProtoInclude(145, typeof(EQGraphValueEventArgs))]
    [ProtoInclude(146, typeof(EffectsRackDspUsageValueEventArgs))]
    [ProtoInclude(147, typeof(EffectsRackSlotContentValueEventArgs))]
    [ProtoInclude(148, typeof(EffectsRackTypeDspUsageValueEventArgs))]
    [ProtoInclude(149, typeof(Events.EventCueActionListValueEventArgs))]
    [ProtoInclude(150, typeof(Events.EventCueActionValueEventArgs))]
    [ProtoInclude(151, typeof(Events.EventDestinationValueEventArgs))]
    [ProtoInclude(152, typeof(Events.EventLinkableEventArgs))]
    [ProtoInclude(153, typeof(Events.EventListCmdValueEventArgs))]
    [ProtoInclude(154, typeof(Events.EventListValueEventArgs))]
    [ProtoInclude(155, typeof(Events.EventModulePathListValueEventArgs))]
    [ProtoInclude(156, typeof(Events.EventModulePathValueEventArgs))]
    [ProtoInclude(157, typeof(Events.EventModuleSettingsValueEventArgs))]
    [ProtoInclude(158, typeof(Events.EventSourceValueEventArgs))]
    [ProtoInclude(159, typeof(Events.EventStateListValueEventArgs))]
    [ProtoInclude(160, typeof(Events.EventStateValueEventArgs))]
    [ProtoInclude(161, typeof(Events.EventValueEventArgs))]
    [ProtoInclude(162, typeof(FftOverlayControllerRegRegTypeValueEventArgs))]
    [ProtoInclude(163, typeof(FileAssignerArgs.Commands.FileOperationRequestValueEventArgs))]
    [ProtoInclude(164, typeof(FileAssignerArgs.Display.FileSystemEntryListValueEventArgs))]
    [ProtoInclude(165, typeof(FileCmdAssignerArgs))]
    [ProtoInclude(166, typeof(FileNavigatorAssignerArgs))]
    [ProtoInclude(167, typeof(FilePathInfoListValueEventArgs))]
    [ProtoInclude(168, typeof(FilePathInfoValueEventArgs))]
    [ProtoInclude(169, typeof(FormatIdListValueEventArgs))]
    [ProtoInclude(170, typeof(FormatIdValueEventArgs))]
    [ProtoInclude(171, typeof(FormatInfoListValueEventArgs))]
    [ProtoInclude(172, typeof(FunctionIdValueEventArgs))]
    [ProtoInclude(173, typeof(FusionProcessingOrderValueEventArgs))]
    [ProtoInclude(174, typeof(GenericValueEventArgs))]
    [ProtoInclude(175, typeof(GpiStatesListValueEventArgs))]
    [ProtoInclude(176, typeof(GpioCollectionValueEventArgs))]
    [ProtoInclude(177, typeof(GpoSetStatesValueEventArgs))]
    [ProtoInclude(178, typeof(GpoStatesListValueEventArgs))]
    [ProtoInclude(179, typeof(IODevice.ClassificationsValueEventArgs))]
    [ProtoInclude(180, typeof(IODevice.DanteDeviceListValueEventArgs))]
    [ProtoInclude(181, typeof(IODevice.DeviceConflictValueEventArgs))]
    [ProtoInclude(182, typeof(IODevice.DeviceIOSettingsValueEventArgs))]
    [ProtoInclude(183, typeof(IODevice.DevicesSettingsValueEventArgs))]
    [ProtoInclude(184, typeof(IODevice.NdiDeviceListEventArgs))]
    [ProtoInclude(185, typeof(IODevice.PortLockValueEventArgs))]
    [ProtoInclude(186, typeof(IODevice.RedundancyValueEventArgs))]
    [ProtoInclude(187, typeof(IODevice.SdpDeviceListValueEventArgs))]
    [ProtoInclude(188, typeof(InlineConsoleProcessingOrderValueEventArgs))]
    [ProtoInclude(189, typeof(InputActionsListValueEventArgs))]
    [ProtoInclude(190, typeof(Int64ValueEventArgs))]
    [ProtoInclude(191, typeof(IntFloatDictionaryValueEventArgs))]
    [ProtoInclude(192, typeof(IntHashSetValueEventArgs))]
    [ProtoInclude(193, typeof(IntListValueEventArgs))]
    [ProtoInclude(194, typeof(IntValueEventArgs))]
    [ProtoInclude(195, typeof(IpSettingsListValueEventArgs))]
    [ProtoInclude(196, typeof(IpSettingsValueEventArgs))]
    [ProtoInclude(197, typeof(JellyfishSelectedLegsValueEventArgs))]
    [ProtoInclude(198, typeof(KvmCardListValueEventArgs))]
    [ProtoInclude(199, typeof(KvmCardProxyListValueEventArgs))]
    [ProtoInclude(200, typeof(KvmCardProxyValueEventArgs))]
    [ProtoInclude(201, typeof(KvmCardValueEventArgs))]
    [ProtoInclude(202, typeof(LayerAndBankSelectionsValueEventArgs))]
    [ProtoInclude(203, typeof(LayerBankEventArgs))]
    [ProtoInclude(204, typeof(LayerCueEventArgs))]
    [ProtoInclude(205, typeof(LayerMetadataValueEventArgs))]
    [ProtoInclude(206, typeof(LayerPositionValueEventArgs))]
    [ProtoInclude(207, typeof(LedValueEventArgs))]
    [ProtoInclude(208, typeof(LicenceManagerArgs.LicenceDetailsListValueEventArgs))]
    [ProtoInclude(209, typeof(LicenceManagerArgs.LicensedFeaturesValueEventArgs))]
    [ProtoInclude(210, typeof(LoadDataValueEventArgs))]
    [ProtoInclude(211, typeof(LogitonixAssignerArgs.AutomationActionEventArgs))]
    [ProtoInclude(212, typeof(LogitonixAssignerArgs.KeyCommandValueEventArgs))]
    [ProtoInclude(213, typeof(LogitonixAssignerArgs.LayerOptionsValueEventArgs))]
    [ProtoInclude(214, typeof(LogitonixAssignerArgs.MeterConfigurationValueEventArgs))]
    [ProtoInclude(215, typeof(LogitonixAssignerArgs.NucleusXPageSelectionValueEventArgs))]
    [ProtoInclude(216, typeof(LogitonixAssignerArgs.PluginInformationListValueEventArgs))]
    [ProtoInclude(217, typeof(LogitonixAssignerArgs.PluginInstanceValueEventArgs))]
    [ProtoInclude(218, typeof(LogitonixAssignerArgs.PluginPositionChangeValueEventArgs))]
    [ProtoInclude(219, typeof(LogitonixAssignerArgs.UfPageSelectionValueEventArgs))]
    [ProtoInclude(220, typeof(LongNameSetValueEventArgs))]
    [ProtoInclude(221, typeof(LoudnessMeterSettingsValueEventArgs))]
    [ProtoInclude(222, typeof(MatrixBankValueEventArgs))]
    [ProtoInclude(223, typeof(MatrixCrosspointValueEventArgs))]
    [ProtoInclude(224, typeof(MatrixInputValueEventArgs))]
    [ProtoInclude(225, typeof(MirrorRouteDestListValueEventArgs))]
    [ProtoInclude(226, typeof(MiscAssignerArgs.AuthorisationRequestValueEventArgs))]
    [ProtoInclude(227, typeof(MiscAssignerArgs.AuthorisationResponseValueEventArgs))]
    [ProtoInclude(228, typeof(MixPassIdAndNameValueEventArgs))]
    [ProtoInclude(229, typeof(MixPassIdAndStringValueEventArgs))]
    [ProtoInclude(230, typeof(MixPassIdsAndStringsValueEventArgs))]
    [ProtoInclude(231, typeof(MixPassListValueEventArgs))]
    [ProtoInclude(232, typeof(MsgValueEventArgs))]
    [ProtoInclude(233, typeof(NameDisplayValueEventArgs))]
    [ProtoInclude(234, typeof(NameValueEventArgs))]
    [ProtoInclude(235, typeof(NullableIntValueEventArgs))]
    [ProtoInclude(236, typeof(OSC.OscDevicesIpSettingsValueEventArgs))]
    [ProtoInclude(237, typeof(OSC.OscParameterValueEventArgs))]
    [ProtoInclude(238, typeof(OfflineConfig.ExportValueEventArgs))]
    [ProtoInclude(239, typeof(OfflineConfig.ImportValueEventArgs))]
    [ProtoInclude(240, typeof(Oracle.FirmwareUpdate.RackCardInfoValueEventArgs))]
    [ProtoInclude(241, typeof(Oracle.LogicalPathInfoListValueEventArgs))]
    [ProtoInclude(242, typeof(Oracle.LogicalPathInfoValueEventArgs))]
    [ProtoInclude(243, typeof(OutputActionsListValueEventArgs))]
    [ProtoInclude(244, typeof(PatchRoutingArgs.PatchRoutingValueEventArgs))]
    [ProtoInclude(245, typeof(PathDisplayNumMapValueEventArgs))]
    [ProtoInclude(246, typeof(PathListValueEventArgs))]
    [ProtoInclude(247, typeof(PresetAssignerArgs.DeskPresetCommandValueEventArgs))]
    [ProtoInclude(248, typeof(PresetAssignerArgs.DeskPresetInfoListValueEventArgs))]
    [ProtoInclude(249, typeof(PresetAssignerArgs.DeskPresetInfoValueEventArgs))]
    [ProtoInclude(250, typeof(PresetAssignerArgs.DeskPresetRecallDataValueEventArgs))]
    [ProtoInclude(251, typeof(PresetAssignerArgs.PathPresetCommandValueEventArgs))]
    [ProtoInclude(252, typeof(PresetAssignerArgs.PathPresetPreviewDataListValueEventArgs))]
    [ProtoInclude(253, typeof(PresetAssignerArgs.ProcessingSectionsValueEventArgs))]
    [ProtoInclude(254, typeof(ProcessingOrderValueEventArgs))]
    [ProtoInclude(255, typeof(ProgressPopupValueEventArgs))]
    [ProtoInclude(256, typeof(Project.Commands.ServerCommandInfoListValueEventArgs))]
    [ProtoInclude(257, typeof(Project.Remote.PathAndGuidValueEventArgs))]
    [ProtoInclude(258, typeof(ProjectCmdAssignerArgs))]
    [ProtoInclude(259, typeof(ProjectSaveStatusEventArgs))]
    [ProtoInclude(260, typeof(ProjectStatusEventArgs))]
    [ProtoInclude(261, typeof(ProtectFilterValueEventArgs))]
    [ProtoInclude(262, typeof(RackCardInfoValueEventArgs))]
    [ProtoInclude(263, typeof(RealValueEventArgs))]
    [ProtoInclude(264, typeof(RecallProtectFilterValueEventArgs))]
    [ProtoInclude(265, typeof(RecallableRoutingArgs.RecallableRoutingValueEventArgs))]
    [ProtoInclude(266, typeof(RegularAndRegularityListValueEventArgs))]
    [ProtoInclude(267, typeof(RegularValueEventArgs))]
    [ProtoInclude(268, typeof(RegularityListValueEventArgs))]
    [ProtoInclude(269, typeof(RegularityRegularValueEventArgs))]
    [ProtoInclude(270, typeof(RemoteMachineCommandValueEventArgs))]
    [ProtoInclude(271, typeof(RemoteMachineListValueEventArgs))]
    [ProtoInclude(272, typeof(ResetValueEventArgs))]
    [ProtoInclude(273, typeof(SceneFilterValueEventArgs))]
    [ProtoInclude(274, typeof(ScrollValueEventArgs))]
    [ProtoInclude(275, typeof(SelectableItemListValueEventArgs))]
    [ProtoInclude(276, typeof(ServerCommandStateEventArgs))]
    [ProtoInclude(277, typeof(ServerConnectionChangeValueEventArgs))]
    [ProtoInclude(278, typeof(SetCrossfadeFilterValueEventArgs))]
    [ProtoInclude(279, typeof(SetEffectsRackSlotValueEventArgs))]
    [ProtoInclude(280, typeof(SetFormatValueEventArgs))]
    [ProtoInclude(281, typeof(SetGlobalFilterValueEventArgs))]
    [ProtoInclude(282, typeof(SetSceneFilterValueEventArgs))]
    [ProtoInclude(283, typeof(SlimlineCrossfadeFilterValueEventArgs))]
    [ProtoInclude(284, typeof(SnapshotFilterValueEventArgs))]
    [ProtoInclude(285, typeof(SoftKeyRenameFunctionSlotValueEventArgs))]
    [ProtoInclude(286, typeof(SoftKeyReplaceFunctionValueEventArgs))]
    [ProtoInclude(287, typeof(SoftKeysAssignerArgs.SoftKeyFunctionAssignmentsValueEventArgs))]
    [ProtoInclude(288, typeof(SoftKeysAssignerArgs.SoftKeyRequestRenameValueEventArgs))]
    [ProtoInclude(289, typeof(SoftKeysAssignerArgs.SoftKeyRequestSwapValueEventArgs))]
    [ProtoInclude(290, typeof(StringListValueEventArgs))]
    [ProtoInclude(291, typeof(SubnetValidationValueEventArgs))]
    [ProtoInclude(292, typeof(SwitchValueEventArgs))]
    [ProtoInclude(293, typeof(TabletBridge.TabletDataValueEventArgs))]
    [ProtoInclude(294, typeof(TestHarnessArgs.TestHarnessDanteConnectConfigValueEventArgs))]
    [ProtoInclude(295, typeof(TestHarnessArgs.TestHarnessDscopeReadingValueEventArgs))]
    [ProtoInclude(296, typeof(TestHarnessArgs.TestHarnessLicenceFileNamesValueEventArgs))]
    [ProtoInclude(297, typeof(TestHarnessArgs.TestHarnessLicenceKeysValueEventArgs))]
    [ProtoInclude(298, typeof(TestHarnessArgs.TestHarnessZenleLinConfigValueEventArgs))]
    [ProtoInclude(299, typeof(TextValueEventArgs))]
    [ProtoInclude(300, typeof(TileDeleteContainerValueEventArgs))]
    [ProtoInclude(301, typeof(TileLayerEventArgs))]
    [ProtoInclude(302, typeof(TileListValueEventArgs))]
    [ProtoInclude(303, typeof(TileNamesValueEventArgs))]
    [ProtoInclude(304, typeof(TileValueEventArgs))]
    [ProtoInclude(305, typeof(TimecodeLib.TimecodeSourceValueEventArgs))]
    [ProtoInclude(306, typeof(TimecodeLib.TimecodeValueEventArgs))]
    [ProtoInclude(307, typeof(TouchValueEventArgs))]
    [ProtoInclude(308, typeof(ValueAndLegendsValueEventArgs))]
    [ProtoInclude(309, typeof(VersionListValueEventArgs))]
    [ProtoInclude(310, typeof(EnumValueEventArgs<AmbisonicsBinauralHrtfData>))]
    [ProtoInclude(311, typeof(EnumValueEventArgs<AmbisonicsBinauralVirtualSpeakerArray>))]
    [ProtoInclude(312, typeof(EnumValueEventArgs<AmbisonicsComponentOrdering>))]
    [ProtoInclude(313, typeof(EnumValueEventArgs<AmbisonicsDecoderMode>))]
    [ProtoInclude(314, typeof(EnumValueEventArgs<AmbisonicsDecoderMultiSpeakerFormat>))]
    [ProtoInclude(315, typeof(EnumValueEventArgs<AmbisonicsDecoderOutputTarget>))]
    [ProtoInclude(316, typeof(EnumValueEventArgs<AmbisonicsDecoderSpeakerPairWidth>))]
    [ProtoInclude(317, typeof(EnumValueEventArgs<AmbisonicsMultiSpeakerDecoderType>))]
    [ProtoInclude(318, typeof(EnumValueEventArgs<AmbisonicsNormalisation>))]
    [ProtoInclude(319, typeof(EnumValueEventArgs<AmbisonicsOrder>))]
    [ProtoInclude(320, typeof(EnumValueEventArgs<AmbisonicsRegularArrayShelfFreq>))]
    [ProtoInclude(321, typeof(EnumValueEventArgs<AmbisonicsTranscoderInputFormat>))]
    [ProtoInclude(322, typeof(EnumValueEventArgs<AnalogueInputMode>))]
    [ProtoInclude(323, typeof(EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionAFLSource>))]
    [ProtoInclude(324, typeof(EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode>))]
    [ProtoInclude(325, typeof(EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode>))]
    [ProtoInclude(326, typeof(EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource>))]
    [ProtoInclude(327, typeof(EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionPFLSource>))]
    [ProtoInclude(328, typeof(EnumValueEventArgs<AudioProcessingPack>))]
    [ProtoInclude(329, typeof(EnumValueEventArgs<AutoBpmSignalType>))]
    [ProtoInclude(330, typeof(EnumValueEventArgs<AutoPanLfoShape>))]
    [ProtoInclude(331, typeof(EnumValueEventArgs<AutomationMode>))]
    [ProtoInclude(332, typeof(EnumValueEventArgs<AutomationSceneRecallMode>))]
    [ProtoInclude(333, typeof(EnumValueEventArgs<BacklightColour>))]
    [ProtoInclude(334, typeof(EnumValueEventArgs<BassManagementFilterOrder>))]
    [ProtoInclude(335, typeof(EnumValueEventArgs<BlitzerNominalRatio>))]
    [ProtoInclude(336, typeof(EnumValueEventArgs<BusCompAttack>))]
    [ProtoInclude(337, typeof(EnumValueEventArgs<BusCompRatio>))]
    [ProtoInclude(338, typeof(EnumValueEventArgs<BusCompRelease>))]
    [ProtoInclude(339, typeof(EnumValueEventArgs<BusFeedPoint>))]
    [ProtoInclude(340, typeof(EnumValueEventArgs<BusFeedRelativeToFader>))]
    [ProtoInclude(341, typeof(EnumValueEventArgs<ChannelSource>))]
    [ProtoInclude(342, typeof(EnumValueEventArgs<ChorusVoices>))]
    [ProtoInclude(343, typeof(EnumValueEventArgs<ConnectivityMode>))]
    [ProtoInclude(344, typeof(EnumValueEventArgs<CueManagerMode>))]
    [ProtoInclude(345, typeof(EnumValueEventArgs<DawType>))]
    [ProtoInclude(346, typeof(EnumValueEventArgs<DeEsserCompressionMode>))]
    [ProtoInclude(347, typeof(EnumValueEventArgs<DeEsserFilterType>))]
    [ProtoInclude(348, typeof(EnumValueEventArgs<DeNoiserAttack>))]
    [ProtoInclude(349, typeof(EnumValueEventArgs<DeNoiserRange>))]
    [ProtoInclude(350, typeof(EnumValueEventArgs<DeNoiserRelease>))]
    [ProtoInclude(351, typeof(EnumValueEventArgs<DelayMode>))]
    [ProtoInclude(352, typeof(EnumValueEventArgs<DownMixerAttenuation>))]
    [ProtoInclude(353, typeof(EnumValueEventArgs<DspHardwareVariant>))]
    [ProtoInclude(354, typeof(EnumValueEventArgs<DynamicEqTriggerMode>))]
    [ProtoInclude(355, typeof(EnumValueEventArgs<DynamicsFilterType>))]
    [ProtoInclude(356, typeof(EnumValueEventArgs<Enums.DeviceListSortingType>))]
    [ProtoInclude(357, typeof(EnumValueEventArgs<Enums.Displays.MeterScale>))]
    [ProtoInclude(358, typeof(EnumValueEventArgs<Enums.KvmDisplayConnections>))]
    [ProtoInclude(359, typeof(EnumValueEventArgs<Enums.NoteValue>))]
    [ProtoInclude(360, typeof(EnumValueEventArgs<Enums.PannerDownmix>))]
    [ProtoInclude(361, typeof(EnumValueEventArgs<Enums.PathFaderType>))]
    [ProtoInclude(362, typeof(EnumValueEventArgs<Enums.PathLinkMode>))]
    [ProtoInclude(363, typeof(EnumValueEventArgs<Enums.PathProcessingLocation>))]
    [ProtoInclude(364, typeof(EnumValueEventArgs<Enums.SoloChannelDirectInput>))]
    [ProtoInclude(365, typeof(EnumValueEventArgs<Enums.StereoChannelMonoMode>))]
    [ProtoInclude(366, typeof(EnumValueEventArgs<FenledexMeterCalibrationMode>))]
    [ProtoInclude(367, typeof(EnumValueEventArgs<FenledexMeterFWeight>))]
    [ProtoInclude(368, typeof(EnumValueEventArgs<FenledexMeterTWeight>))]
    [ProtoInclude(369, typeof(EnumValueEventArgs<FftAnalyserSpeed>))]
    [ProtoInclude(370, typeof(EnumValueEventArgs<FftOverlayControllerType>))]
    [ProtoInclude(371, typeof(EnumValueEventArgs<FftOverlayPathFeedPoint>))]
    [ProtoInclude(372, typeof(EnumValueEventArgs<FftOverlaySectionFeedPoint>))]
    [ProtoInclude(373, typeof(EnumValueEventArgs<FlangerClassicCurve>))]
    [ProtoInclude(374, typeof(EnumValueEventArgs<FormatMonitoringMuteSoloMode>))]
    [ProtoInclude(375, typeof(EnumValueEventArgs<GeneratorFunction>))]
    [ProtoInclude(376, typeof(EnumValueEventArgs<GraphicEQGainRange>))]
    [ProtoInclude(377, typeof(EnumValueEventArgs<HibernationState>))]
    [ProtoInclude(378, typeof(EnumValueEventArgs<IODevice.BlacklightPortMode>))]
    [ProtoInclude(379, typeof(EnumValueEventArgs<IODevice.PhysicalPortMode>))]
    [ProtoInclude(380, typeof(EnumValueEventArgs<IODevice.RensaviaOutputPairSettings.ClockSelection>))]
    [ProtoInclude(381, typeof(EnumValueEventArgs<IODevice.RensaviaOutputPairSettings.Rate>))]
    [ProtoInclude(382, typeof(EnumValueEventArgs<KvmFunctions>))]
    [ProtoInclude(383, typeof(EnumValueEventArgs<LayerType>))]
    [ProtoInclude(384, typeof(EnumValueEventArgs<LedColourType>))]
    [ProtoInclude(385, typeof(EnumValueEventArgs<LoudnessMeterMode>))]
    [ProtoInclude(386, typeof(EnumValueEventArgs<MasterTileMuteUserMode>))]
    [ProtoInclude(387, typeof(EnumValueEventArgs<Model>))]
    [ProtoInclude(388, typeof(EnumValueEventArgs<MultiBandCompSoloSource>))]
    [ProtoInclude(389, typeof(EnumValueEventArgs<MultiTapDelayFilterType>))]
    [ProtoInclude(390, typeof(EnumValueEventArgs<OSC.DbSoundscapeDelay>))]
    [ProtoInclude(391, typeof(EnumValueEventArgs<OSC.DbSoundscapeMappingArea>))]
    [ProtoInclude(392, typeof(EnumValueEventArgs<OSC.OscDeviceType>))]
    [ProtoInclude(393, typeof(EnumValueEventArgs<PathLabelLcd>))]
    [ProtoInclude(394, typeof(EnumValueEventArgs<PathMainSoloFeedPoint>))]
    [ProtoInclude(395, typeof(EnumValueEventArgs<PhaseScopeLeqIntegration>))]
    [ProtoInclude(396, typeof(EnumValueEventArgs<PhaseScopeMeterType>))]
    [ProtoInclude(397, typeof(EnumValueEventArgs<PhaseScopePeakHoldTime>))]
    [ProtoInclude(398, typeof(EnumValueEventArgs<PhysicalModel>))]
    [ProtoInclude(399, typeof(EnumValueEventArgs<PrimarySourceExpanderDetectorMode>))]
    [ProtoInclude(400, typeof(EnumValueEventArgs<PrimarySourceExpanderTimeConstant>))]
    [ProtoInclude(401, typeof(EnumValueEventArgs<QueryMode>))]
    [ProtoInclude(402, typeof(EnumValueEventArgs<RackGateLevelMode>))]
    [ProtoInclude(403, typeof(EnumValueEventArgs<Redundancy.RedundancyRank>))]
    [ProtoInclude(404, typeof(EnumValueEventArgs<ReverbHallERType>))]
    [ProtoInclude(405, typeof(EnumValueEventArgs<RtaScale>))]
    [ProtoInclude(406, typeof(EnumValueEventArgs<RtaSpeed>))]
    [ProtoInclude(407, typeof(EnumValueEventArgs<SampleRate>))]
    [ProtoInclude(408, typeof(EnumValueEventArgs<ScreenPageMenuRootItem>))]
    [ProtoInclude(409, typeof(EnumValueEventArgs<ScreenPageMenuSetupFileManagerItem>))]
    [ProtoInclude(410, typeof(EnumValueEventArgs<ScreenPageMenuSetupItem>))]
    [ProtoInclude(411, typeof(EnumValueEventArgs<ScreenPageMenuSetupOptionsItem>))]
    [ProtoInclude(412, typeof(EnumValueEventArgs<ScreenPageMenuSetupSystemPowerItem>))]
    [ProtoInclude(413, typeof(EnumValueEventArgs<ScreenPageMenuToolsItem>))]
    [ProtoInclude(414, typeof(EnumValueEventArgs<ScreenPageSoftkeyMenuSelection>))]
    [ProtoInclude(415, typeof(EnumValueEventArgs<ShowMode>))]
    [ProtoInclude(416, typeof(EnumValueEventArgs<SnmpAuthenticationProtocol>))]
    [ProtoInclude(417, typeof(EnumValueEventArgs<SnmpPrivacyProtocol>))]
    [ProtoInclude(418, typeof(EnumValueEventArgs<SoloBusToFeed>))]
    [ProtoInclude(419, typeof(EnumValueEventArgs<StereoIdentGainOption>))]
    [ProtoInclude(420, typeof(EnumValueEventArgs<StereoMonitoringLegChoice>))]
    [ProtoInclude(421, typeof(EnumValueEventArgs<SwapMode>))]
    [ProtoInclude(422, typeof(EnumValueEventArgs<SyncSource>))]
    [ProtoInclude(423, typeof(EnumValueEventArgs<TfAnalyserAveragingMode>))]
    [ProtoInclude(424, typeof(EnumValueEventArgs<TfAnalyserFftLength>))]
    [ProtoInclude(425, typeof(EnumValueEventArgs<TfAnalyserIrDisplayMode>))]
    [ProtoInclude(426, typeof(EnumValueEventArgs<TileTestModeType>))]
    [ProtoInclude(427, typeof(EnumValueEventArgs<TimecodeLib.eFrameRate>))]
    [ProtoInclude(428, typeof(EnumValueEventArgs<TransmissionMode>))]
    [ProtoInclude(429, typeof(EnumValueEventArgs<UnitsSystem>))]
    [ProtoInclude(430, typeof(EnumValueEventArgs<VideoFormat>))]
    [ProtoInclude(431, typeof(ConfigExportValueEventArgs))]
    public class ValueEventArgs : AssignerArgs
    {
        #region KnownTypes

        /// <summary>
        /// The DataContract serializer's list of subtypes, read through the KnownType attribute.
        /// </summary>
        private static readonly HashSet<Type> _knownTypes = new HashSet<Type>
        {
            typeof(AccessControlArgs.AccessControlLevelEventArgs),
            typeof(AccessControlArgs.AccessLevelDescriptorsEventArgs),
            typeof(AccessControlArgs.ActiveAccessControlLevelEventArgs),
            typeof(AccessControlArgs.CurrentAccessLevelEventArgs),
            typeof(AccessControlArgs.GetCurrentAccessLevelDescriptorsEventArgs),
            typeof(AccessControlArgs.GuidEventArgs),
            typeof(ActionPathListValueEventArgs),
            typeof(AdapterConnectionStatusLedValueEventArgs),
            typeof(AdaptersConnectionStatusListValueEventArgs),
            typeof(AppNetworkModeValueEventArgs),
            typeof(ApplicationViewControllerArgs.ApplicationViewAnchorChannelViewValueEventArgs),
            typeof(ApplicationViewControllerArgs.ApplicationViewDisplayListValueEventArgs),
            typeof(ApplicationViewControllerArgs.ApplicationViewDisplayValueEventArgs),
            typeof(ApplicationViewControllerArgs.ApplicationViewSelectListValueEventArgs),
            typeof(ApplicationViewControllerArgs.ApplicationViewSelectValueEventArgs),
            typeof(ApplicationViewControllerArgs.ApplicationViewSetupValueEventArgs),
            typeof(ApplicationViewControllerArgs.ApplicationViewValueEventArgs),
            typeof(ApplicationViewControllerArgs.ApplicationViewVisibilityValueEventArgs),
            typeof(AutomationDisplayValueEventArgs),
            typeof(AutomationReleaseValueEventArgs),
            typeof(AutomationReplayValueEventArgs),
            typeof(AutomationWriteValueEventArgs),
            typeof(AvailableEffectsRackBlocksValueEventArgs),
            typeof(BankCopyContainerValueEventArgs),
            typeof(BoolListValueEventArgs),
            typeof(BoolValueEventArgs),
            typeof(BusEffectiveFeedValueEventArgs),
            typeof(BusFeedCopyBatchParamsValueEventArgs),
            typeof(BusFeedValueEventArgs),
            typeof(ChannelCopyBatchCmdAssignerArgs),
            typeof(ChannelCopyCmdAssignerArgs),
            typeof(ChannelCopyParamsValueEventArgs),
            typeof(ChannelNameOptionDisplayValueEventArgs),
            typeof(CommandDetailsValueEventArgs),
            typeof(ConnectionDataValueEventArgs),
            typeof(Connectivity.ServerToClientSlotAssignmentValueEventArgs),
            typeof(ConfigExportValueEventArgs),
            typeof(ConsoleConfigPathInfoListEventArgs),
            typeof(CrawlerFunctionIdSelectionValueEventArgs),
            typeof(CrawlerInputValueEventArgs),
            typeof(CrawlerSaveStateValueEventArgs),
            typeof(CrawlerSelectionValueEventArgs),
            typeof(CrossfadeFilterValueEventArgs),
            typeof(CueListValueEventArgs),
            typeof(CueNavigatorCrossfadeTransitionProgressValueEventArgs),
            typeof(CueNavigatorValueEventArgs),
            typeof(CueValueEventArgs),
            typeof(CustomStringLedValueEventArgs),
            typeof(CustomStringRealValueEventArgs),
            typeof(CustomStringsListRealValueEventArgs),
            typeof(DataBackup.BackupDataProgressValueEventArgs),
            typeof(DataBackup.BackupDataRequestValueEventArgs),
            typeof(DateTimeEventArgs),
            typeof(DawLedRingValueEventArgs),
            typeof(DawStereoMeterValueEventArgs),
            typeof(DeltaValueEventArgs),
            typeof(DisplayRealValueEventArgs),
            typeof(DoubleListValueEventArgs),
            typeof(DrawEQStateValueEventArgs),
            typeof(DriveSpaceInfoValueEventArgs),
            typeof(DualRealValueEventArgs),
            typeof(EQCurveDataValueEventArgs),
            typeof(EQGraphValueEventArgs),
            typeof(EffectsRackDspUsageValueEventArgs),
            typeof(EffectsRackSlotContentValueEventArgs),
            typeof(EffectsRackTypeDspUsageValueEventArgs),
            typeof(EnumValueEventArgs),
            typeof(Events.DeleteEventListValueEventArgs),
            typeof(Events.DuplicateEventListValueEventArgs),
            typeof(Events.EventCueActionListValueEventArgs),
            typeof(Events.EventCueActionValueEventArgs),
            typeof(Events.EventDestinationStateValueEventArgs),
            typeof(Events.EventDestinationValueEventArgs),
            typeof(Events.EventLinkableEventArgs),
            typeof(Events.EventListCmdValueEventArgs),
            typeof(Events.EventListValueEventArgs),
            typeof(Events.EventModulePathListValueEventArgs),
            typeof(Events.EventModulePathValueEventArgs),
            typeof(Events.EventModuleSettingsValueEventArgs),
            typeof(Events.EventModuleStateValueEventArgs),
            typeof(Events.EventSourceStateValueEventArgs),
            typeof(Events.EventSourceValueEventArgs),
            typeof(Events.EventStateListValueEventArgs),
            typeof(Events.EventStateValueEventArgs),
            typeof(Events.EventValueEventArgs),
            typeof(Events.SetEventListEnabledValueEventArgs),
            typeof(FftOverlayControllerRegRegTypeValueEventArgs),
            typeof(FileAssignerArgs.Commands.FileOperationRequestValueEventArgs),
            typeof(FileAssignerArgs.Display.FileSystemEntryListValueEventArgs),
            typeof(FileCmdAssignerArgs),
            typeof(FileNavigatorAssignerArgs),
            typeof(FilePathInfoListValueEventArgs),
            typeof(FilePathInfoValueEventArgs),
            typeof(FormatIdListValueEventArgs),
            typeof(FormatIdValueEventArgs),
            typeof(FormatInfoListValueEventArgs),
            typeof(FunctionIdValueEventArgs),
            typeof(FunctionLabelStringListValueEventArgs),
            typeof(FusionProcessingOrderValueEventArgs),
            typeof(GenericValueEventArgs),
            typeof(GpiStatesListValueEventArgs),
            typeof(GpioCollectionValueEventArgs),
            typeof(GpoSetStatesValueEventArgs),
            typeof(GpoStatesListValueEventArgs),
            typeof(HostedPluginLedValueEventArgs),
            typeof(IODevice.ClassificationsValueEventArgs),
            typeof(IODevice.DanteDeviceListValueEventArgs),
            typeof(IODevice.DeviceConflictValueEventArgs),
            typeof(IODevice.DeviceIOSettingsValueEventArgs),
            typeof(IODevice.DevicesSettingsValueEventArgs),
            typeof(IODevice.NdiDeviceListEventArgs),
            typeof(IODevice.PortLockValueEventArgs),
            typeof(IODevice.RedundancyValueEventArgs),
            typeof(IODevice.SdpDeviceListValueEventArgs),
            typeof(InlineConsoleProcessingOrderValueEventArgs),
            typeof(InputActionsListValueEventArgs),
            typeof(InputRealValueEventArgs),
            typeof(Int64ValueEventArgs),
            typeof(IntFloatDictionaryValueEventArgs),
            typeof(IntHashSetValueEventArgs),
            typeof(IntListValueEventArgs),
            typeof(IntValueEventArgs),
            typeof(InverseLcdBitmapDisplayValueEventArgs),
            typeof(InverseTileBitmapDisplayValueEventArgs),
            typeof(IpSettingsListValueEventArgs),
            typeof(IpSettingsValueEventArgs),
            typeof(JellyfishSelectedLegsValueEventArgs),
            typeof(KvmCardListValueEventArgs),
            typeof(KvmCardProxyListValueEventArgs),
            typeof(KvmCardProxyValueEventArgs),
            typeof(KvmCardValueEventArgs),
            typeof(LayerAndBankSelectionsValueEventArgs),
            typeof(LayerBankContentsValueEventArgs),
            typeof(LayerBankEventArgs),
            typeof(LayerContentsValueEventArgs),
            typeof(LayerCueEventArgs),
            typeof(LayerMetadataValueEventArgs),
            typeof(LayerPositionValueEventArgs),
            typeof(LedValueEventArgs),
            typeof(LicenceManagerArgs.LicenceDetailsListValueEventArgs),
            typeof(LicenceManagerArgs.LicensedFeaturesValueEventArgs),
            typeof(LoadDataValueEventArgs),
            typeof(LogitonixAssignerArgs.AutomationActionEventArgs),
            typeof(LogitonixAssignerArgs.KeyCommandValueEventArgs),
            typeof(LogitonixAssignerArgs.LayerOptionsValueEventArgs),
            typeof(LogitonixAssignerArgs.MeterConfigurationValueEventArgs),
            typeof(LogitonixAssignerArgs.NucleusXPageSelectionValueEventArgs),
            typeof(LogitonixAssignerArgs.PluginInformationListValueEventArgs),
            typeof(LogitonixAssignerArgs.PluginInstanceValueEventArgs),
            typeof(LogitonixAssignerArgs.PluginPositionChangeValueEventArgs),
            typeof(LogitonixAssignerArgs.UfPageSelectionValueEventArgs),
            typeof(LongNameSetValueEventArgs),
            typeof(LoudnessMeterSettingsValueEventArgs),
            typeof(MatrixBankValueEventArgs),
            typeof(MatrixCrosspointValueEventArgs),
            typeof(MatrixInputValueEventArgs),
            typeof(MirrorRouteDestListValueEventArgs),
            typeof(MiscAssignerArgs.AuthorisationRequestValueEventArgs),
            typeof(MiscAssignerArgs.AuthorisationResponseValueEventArgs),
            typeof(MixPassIdAndNameValueEventArgs),
            typeof(MixPassIdAndStringValueEventArgs),
            typeof(MixPassIdNameAndDateValueEventArgs),
            typeof(MixPassIdsAndStringsValueEventArgs),
            typeof(MixPassListValueEventArgs),
            typeof(MsgValueEventArgs),
            typeof(NameDisplayValueEventArgs),
            typeof(NameValueEventArgs),
            typeof(NullableIntValueEventArgs),
            typeof(OSC.OscDevicesIpSettingsValueEventArgs),
            typeof(OSC.OscParameterValueEventArgs),
            typeof(OfflineConfig.ExportValueEventArgs),
            typeof(OfflineConfig.ImportValueEventArgs),
            typeof(OfflineConfig.OfflineConfigBrowserEventArgs),
            typeof(Oracle.FirmwareUpdate.RackCardInfoValueEventArgs),
            typeof(Oracle.LogicalPathInfoListValueEventArgs),
            typeof(Oracle.LogicalPathInfoValueEventArgs),
            typeof(OutputActionsListValueEventArgs),
            typeof(PatchRoutingArgs.PatchRoutingFileNavigatorAssignerArgs),
            typeof(PatchRoutingArgs.PatchRoutingValueEventArgs),
            typeof(PathDisplayNumMapValueEventArgs),
            typeof(PathListValueEventArgs),
            typeof(PresetAssignerArgs.DeskPresetCommandValueEventArgs),
            typeof(PresetAssignerArgs.DeskPresetInfoListValueEventArgs),
            typeof(PresetAssignerArgs.DeskPresetInfoValueEventArgs),
            typeof(PresetAssignerArgs.DeskPresetRecallDataValueEventArgs),
            typeof(PresetAssignerArgs.PathPresetCommandValueEventArgs),
            typeof(PresetAssignerArgs.PathPresetPreviewDataListValueEventArgs),
            typeof(PresetAssignerArgs.ProcessingSectionsValueEventArgs),
            typeof(PresetNavigatorAssignerArgs),
            typeof(PresetPathFiltersValueEventArgs),
            typeof(ProcessingOrderDisplayValueEventArgs),
            typeof(ProcessingOrderValueEventArgs),
            typeof(ProgressPopupValueEventArgs),
            typeof(Project.Commands.ServerCommandInfoListValueEventArgs),
            typeof(Project.Remote.PathAndGuidValueEventArgs),
            typeof(ProjectCmdAssignerArgs),
            typeof(ProjectNavigatorAssignerArgs),
            typeof(ProjectSaveStatusEventArgs),
            typeof(ProjectStatusEventArgs),
            typeof(ProjectUIStatusEventArgs),
            typeof(ProtectFilterValueEventArgs),
            typeof(RackCardInfoValueEventArgs),
            typeof(RealValueEventArgs),
            typeof(RecallProtectFilterValueEventArgs),
            typeof(RecallableRoutingArgs.RecallableRoutingFileNavigatorAssignerArgs),
            typeof(RecallableRoutingArgs.RecallableRoutingValueEventArgs),
            typeof(RoutingAssignerArgs.RoutesQueryValueEventArgs),
            typeof(RoutingAssignerArgs.RoutingValueEventArgs),
            typeof(RegularAndRegularityListValueEventArgs),
            typeof(RegularValueEventArgs),
            typeof(RegularityIntListValueEventArgs),
            typeof(RegularityListValueEventArgs),
            typeof(RegularityRegularIndexValueEventArgs),
            typeof(RegularityRegularValueEventArgs),
            typeof(RemoteMachineCommandValueEventArgs),
            typeof(RemoteMachineListValueEventArgs),
            typeof(RequestRedisplayValueEventArgs),
            typeof(ResetValueEventArgs),
            typeof(SceneFilterValueEventArgs),
            typeof(ScrollValueEventArgs),
            typeof(SelectableItemListValueEventArgs),
            typeof(ServerCommandStateEventArgs),
            typeof(ServerConnectionChangeValueEventArgs),
            typeof(SetCrossfadeFilterValueEventArgs),
            typeof(SetDefaultCrossfadeFilterValueEventArgs),
            typeof(SetEffectsRackSlotValueEventArgs),
            typeof(SetFormatValueEventArgs),
            typeof(SetGlobalFilterValueEventArgs),
            typeof(SetGlobalRecallValueEventArgs),
            typeof(SetGlobalStoreValueEventArgs),
            typeof(SetSceneFilterValueEventArgs),
            typeof(SetSceneRecallValueEventArgs),
            typeof(SetSceneStoreValueEventArgs),
            typeof(ShortNameSetValueEventArgs),
            typeof(SlimlineCrossfadeFilterValueEventArgs),
            typeof(SnapshotFilterValueEventArgs),
            typeof(SoftKeyClearAllFunctionSlotsValueEventArgs),
            typeof(SoftKeyRenameFunctionSlotEventArgs),
            typeof(SoftKeyRenameFunctionSlotValueEventArgs),
            typeof(SoftKeyReplaceFunctionValueEventArgs),
            typeof(SoftKeysAssignerArgs.SoftKeyFunctionAssignmentsValueEventArgs),
            typeof(SoftKeysAssignerArgs.SoftKeyRequestRenameValueEventArgs),
            typeof(SoftKeysAssignerArgs.SoftKeyRequestSwapValueEventArgs),
            typeof(StringListValueEventArgs),
            typeof(SubnetValidationValueEventArgs),
            typeof(SwitchValueEventArgs),
            typeof(TabletBridge.TabletCommandValueEventArgs),
            typeof(TabletBridge.TabletDataValueEventArgs),
            typeof(TempTextValueEventArgs),
            typeof(TestHarnessArgs.TestHarnessDanteConnectConfigValueEventArgs),
            typeof(TestHarnessArgs.TestHarnessDscopeReadingValueEventArgs),
            typeof(TestHarnessArgs.TestHarnessLicenceFileNamesValueEventArgs),
            typeof(TestHarnessArgs.TestHarnessLicenceKeysValueEventArgs),
            typeof(TestHarnessArgs.TestHarnessZenleLinConfigValueEventArgs),
            typeof(TextValueEventArgs),
            typeof(TileDeleteContainerValueEventArgs),
            typeof(TileLayerEventArgs),
            typeof(TileListValueEventArgs),
            typeof(TileNamesValueEventArgs),
            typeof(TileSwitchValueEventArgs),
            typeof(TileTestModeValueEventArgs),
            typeof(TileValueEventArgs),
            typeof(TimecodeLib.TimecodeSourceValueEventArgs),
            typeof(TimecodeLib.TimecodeValueEventArgs),
            typeof(TouchValueEventArgs),
            typeof(ValueAndLegendsValueEventArgs),
            typeof(VersionListValueEventArgs),
            typeof(EnumValueEventArgs<AmbisonicsBinauralHrtfData>),
            typeof(EnumValueEventArgs<AmbisonicsBinauralVirtualSpeakerArray>),
            typeof(EnumValueEventArgs<AmbisonicsComponentOrdering>),
            typeof(EnumValueEventArgs<AmbisonicsDecoderMode>),
            typeof(EnumValueEventArgs<AmbisonicsDecoderMultiSpeakerFormat>),
            typeof(EnumValueEventArgs<AmbisonicsDecoderOutputTarget>),
            typeof(EnumValueEventArgs<AmbisonicsDecoderSpeakerPairWidth>),
            typeof(EnumValueEventArgs<AmbisonicsMultiSpeakerDecoderType>),
            typeof(EnumValueEventArgs<AmbisonicsNormalisation>),
            typeof(EnumValueEventArgs<AmbisonicsOrder>),
            typeof(EnumValueEventArgs<AmbisonicsRegularArrayShelfFreq>),
            typeof(EnumValueEventArgs<AmbisonicsTranscoderInputFormat>),
            typeof(EnumValueEventArgs<AnalogueInputMode>),
            typeof(EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionAFLSource>),
            typeof(EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionFormatComponentSwitchMode>),
            typeof(EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionMainMonitorMode>),
            typeof(EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionMainMonitorSource>),
            typeof(EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionPFLSource>),
            typeof(EnumValueEventArgs<AudioProcessingPack>),
            typeof(EnumValueEventArgs<AutoBpmSignalType>),
            typeof(EnumValueEventArgs<AutoPanLfoShape>),
            typeof(EnumValueEventArgs<AutomationMode>),
            typeof(EnumValueEventArgs<AutomationSceneRecallMode>),
            typeof(EnumValueEventArgs<BacklightColour>),
            typeof(EnumValueEventArgs<BassManagementFilterOrder>),
            typeof(EnumValueEventArgs<BlitzerNominalRatio>),
            typeof(EnumValueEventArgs<BusCompAttack>),
            typeof(EnumValueEventArgs<BusCompRatio>),
            typeof(EnumValueEventArgs<BusCompRelease>),
            typeof(EnumValueEventArgs<BusFeedPoint>),
            typeof(EnumValueEventArgs<BusFeedRelativeToFader>),
            typeof(EnumValueEventArgs<ChannelSource>),
            typeof(EnumValueEventArgs<ChorusVoices>),
            typeof(EnumValueEventArgs<ConnectivityMode>),
            typeof(EnumValueEventArgs<CueManagerMode>),
            typeof(EnumValueEventArgs<DawType>),
            typeof(EnumValueEventArgs<DeEsserCompressionMode>),
            typeof(EnumValueEventArgs<DeEsserFilterType>),
            typeof(EnumValueEventArgs<DeNoiserAttack>),
            typeof(EnumValueEventArgs<DeNoiserRange>),
            typeof(EnumValueEventArgs<DeNoiserRelease>),
            typeof(EnumValueEventArgs<DelayMode>),
            typeof(EnumValueEventArgs<DownMixerAttenuation>),
            typeof(EnumValueEventArgs<DspHardwareVariant>),
            typeof(EnumValueEventArgs<DynamicEqTriggerMode>),
            typeof(EnumValueEventArgs<DynamicsFilterType>),
            typeof(EnumValueEventArgs<Enums.DeviceListSortingType>),
            typeof(EnumValueEventArgs<Enums.Displays.MeterScale>),
            typeof(EnumValueEventArgs<Enums.KvmDisplayConnections>),
            typeof(EnumValueEventArgs<Enums.NoteValue>),
            typeof(EnumValueEventArgs<Enums.PannerDownmix>),
            typeof(EnumValueEventArgs<Enums.PathFaderType>),
            typeof(EnumValueEventArgs<Enums.PathLinkMode>),
            typeof(EnumValueEventArgs<Enums.PathProcessingLocation>),
            typeof(EnumValueEventArgs<Enums.SoloChannelDirectInput>),
            typeof(EnumValueEventArgs<Enums.StereoChannelMonoMode>),
            typeof(EnumValueEventArgs<FenledexMeterCalibrationMode>),
            typeof(EnumValueEventArgs<FenledexMeterFWeight>),
            typeof(EnumValueEventArgs<FenledexMeterTWeight>),
            typeof(EnumValueEventArgs<FftAnalyserSpeed>),
            typeof(EnumValueEventArgs<FftOverlayControllerType>),
            typeof(EnumValueEventArgs<FftOverlayPathFeedPoint>),
            typeof(EnumValueEventArgs<FftOverlaySectionFeedPoint>),
            typeof(EnumValueEventArgs<FlangerClassicCurve>),
            typeof(EnumValueEventArgs<FormatMonitoringMuteSoloMode>),
            typeof(EnumValueEventArgs<GeneratorFunction>),
            typeof(EnumValueEventArgs<GraphicEQGainRange>),
            typeof(EnumValueEventArgs<HibernationState>),
            typeof(EnumValueEventArgs<IODevice.BlacklightPortMode>),
            typeof(EnumValueEventArgs<IODevice.PhysicalPortMode>),
            typeof(EnumValueEventArgs<IODevice.RensaviaOutputPairSettings.ClockSelection>),
            typeof(EnumValueEventArgs<IODevice.RensaviaOutputPairSettings.Rate>),
            typeof(EnumValueEventArgs<KvmFunctions>),
            typeof(EnumValueEventArgs<LayerType>),
            typeof(EnumValueEventArgs<LedColourType>),
            typeof(EnumValueEventArgs<LoudnessMeterMode>),
            typeof(EnumValueEventArgs<MasterTileMuteUserMode>),
            typeof(EnumValueEventArgs<Model>),
            typeof(EnumValueEventArgs<MultiBandCompSoloSource>),
            typeof(EnumValueEventArgs<MultiTapDelayFilterType>),
            typeof(EnumValueEventArgs<OSC.DbSoundscapeDelay>),
            typeof(EnumValueEventArgs<OSC.DbSoundscapeMappingArea>),
            typeof(EnumValueEventArgs<OSC.OscDeviceType>),
            typeof(EnumValueEventArgs<PathLabelLcd>),
            typeof(EnumValueEventArgs<PathMainSoloFeedPoint>),
            typeof(EnumValueEventArgs<PhaseScopeLeqIntegration>),
            typeof(EnumValueEventArgs<PhaseScopeMeterType>),
            typeof(EnumValueEventArgs<PhaseScopePeakHoldTime>),
            typeof(EnumValueEventArgs<PhysicalModel>),
            typeof(EnumValueEventArgs<PrimarySourceExpanderDetectorMode>),
            typeof(EnumValueEventArgs<PrimarySourceExpanderTimeConstant>),
            typeof(EnumValueEventArgs<QueryMode>),
            typeof(EnumValueEventArgs<RackGateLevelMode>),
            typeof(EnumValueEventArgs<Redundancy.RedundancyRank>),
            typeof(EnumValueEventArgs<ReverbHallERType>),
            typeof(EnumValueEventArgs<RtaScale>),
            typeof(EnumValueEventArgs<RtaSpeed>),
            typeof(EnumValueEventArgs<SampleRate>),
            typeof(EnumValueEventArgs<ScreenPageMenuRootItem>),
            typeof(EnumValueEventArgs<ScreenPageMenuSetupFileManagerItem>),
            typeof(EnumValueEventArgs<ScreenPageMenuSetupItem>),
            typeof(EnumValueEventArgs<ScreenPageMenuSetupOptionsItem>),
            typeof(EnumValueEventArgs<ScreenPageMenuSetupSystemPowerItem>),
            typeof(EnumValueEventArgs<ScreenPageMenuToolsItem>),
            typeof(EnumValueEventArgs<ScreenPageSoftkeyMenuSelection>),
            typeof(EnumValueEventArgs<ShowMode>),
            typeof(EnumValueEventArgs<SnmpAuthenticationProtocol>),
            typeof(EnumValueEventArgs<SnmpPrivacyProtocol>),
            typeof(EnumValueEventArgs<SoloBusToFeed>),
            typeof(EnumValueEventArgs<StereoIdentGainOption>),
            typeof(EnumValueEventArgs<StereoMonitoringLegChoice>),
            typeof(EnumValueEventArgs<SwapMode>),
            typeof(EnumValueEventArgs<SyncSource>),
            typeof(EnumValueEventArgs<TfAnalyserAveragingMode>),
            typeof(EnumValueEventArgs<TfAnalyserFftLength>),
            typeof(EnumValueEventArgs<TfAnalyserIrDisplayMode>),
            typeof(EnumValueEventArgs<TileTestModeType>),
            typeof(EnumValueEventArgs<TimecodeLib.eFrameRate>),
            typeof(EnumValueEventArgs<TransmissionMode>),
            typeof(EnumValueEventArgs<UnitsSystem>),
            typeof(EnumValueEventArgs<VideoFormat>)
        };

        /// <summary>
        /// Registers more DataContract subtypes, normally from other assemblies, before the
        /// serializer first asks for the known types.
        /// </summary>
        public static void AddKnownTypes(params Type[] types)
        {
            PriroraAssert.Assert(types != null, "types != null");
            PriroraAssert.Assert(PriroraAssert.ForAll(types, type => type != null), "PriroraAssert.ForAll(types, type => type != null)");

            lock (_knownTypes)
            {
                _knownTypes.UnionWith(types);
            }
        }

        /// <summary>
        /// Named by the KnownType attribute; also walked to prepare the protobuf type model.
        /// </summary>
        public static IEnumerable<Type> GetKnownTypes()
        {
            lock (_knownTypes)
            {
                return _knownTypes;
            }
        }

        #endregion

        /// <summary>
        /// Wraps a list of switch states.
        /// </summary>
        public static ValueEventArgs From(List<bool> values)
        {
            return new BoolListValueEventArgs(values);
        }

        /// <summary>
        /// True when the value cannot change after construction, so one instance may be shared.
        /// Subtypes holding lists or other changeable parts return false.
        /// </summary>
        public virtual bool CanBeConsideredImmutable
        {
            get { return true; }
        }

        /// <summary>
        /// The value as shown to a user; subtypes with a display form override it.
        /// </summary>
        public virtual string ToDisplayString()
        {
            return ToString();
        }
    }
}
