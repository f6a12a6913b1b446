/*
 * Holds two lookup lists as shared static data: one of assigner regularities and one of auto
 * sections. Other code can enumerate them or test them for membership. Both lists are filled once
 * by their initialisers, and each name appears in its list only once, so a Contains check gives a
 * plain yes or no. Nothing here ties the two lists together: an entry in one says nothing about
 * the other. Order is kept as written when either list is enumerated.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.Auxes;

namespace ViewModel
{
    /// <summary>
    /// The class is not static, but every member is. An instance adds nothing, so reach the lists
    /// through the type name.
    /// </summary>
    internal class AutoSectionLists
    {
        /// <summary>
        /// Readonly fixes only the field's reference. The List itself still allows Add, Remove and
        /// Clear, and because the field is shared, any such change would be seen by every reader in
        /// the assembly. A Contains lookup walks the list from the start, so its cost grows with
        /// the number of entries.
        /// </summary>
        public static readonly List<AssignerRegularity> SupportedRegularities = new List<AssignerRegularity>
        {
            AssignerRegularity.Path,
            AssignerRegularity.Input,
            AssignerRegularity.Output,
            AssignerRegularity.Destination,
            AssignerRegularity.AuxPath,
            AssignerRegularity.Source,
            AssignerRegularity.SpotLight,
            AssignerRegularity.IpPath,
            AssignerRegularity.IpSumAuxGroup,
            AssignerRegularity.IpOutput,
            AssignerRegularity.IpDestination,
            AssignerRegularity.Insert,
            AssignerRegularity.Record,
            AssignerRegularity.SumGroup,
            AssignerRegularity.SumAuxGroup,
            AssignerRegularity.IpSumGroup,
            AssignerRegularity.IpAuxPath,
            AssignerRegularity.VcaGroup,
            AssignerRegularity.OppositionGroup,
            AssignerRegularity.MonitorBus,
            AssignerRegularity.MonitorDestination,
            AssignerRegularity.AlertSource,
            AssignerRegularity.CueBus,
            AssignerRegularity.StereoSumGroup,
            AssignerRegularity.StereoSourcePair,
            AssignerRegularity.Link,
            AssignerRegularity.IpLink,
            AssignerRegularity.IpSurface,
            AssignerRegularity.Router,
            AssignerRegularity.Aux,
            AssignerRegularity.PathAndAux,
            AssignerRegularity.Destination11,
            AssignerRegularity.Destination51,
            AssignerRegularity.RemoteSourcePair,
            AssignerRegularity.RemoteDestinationPair,
            AssignerRegularity.PeopleLog,
            AssignerRegularity.Kramer,
            AssignerRegularity.Surface,
            AssignerRegularity.MiscSetup,
            AssignerRegularity.GpioLine,
            AssignerRegularity.Relay,
            AssignerRegularity.Network,
            AssignerRegularity.DanteCard,
            AssignerRegularity.ProAudioServer,
            AssignerRegularity.ProAudioServerPath,
            AssignerRegularity.ProAudioServerAux,
            AssignerRegularity.ProAudioServerSumGroup,
            AssignerRegularity.ProAudioServerSumAuxGroup,
            AssignerRegularity.ProAudioServerOppositionGroup,
            AssignerRegularity.ProAudioServerMonitorBus,
            AssignerRegularity.ProAudioServerCueBus,
            AssignerRegularity.ProAudioServerRouter,
            AssignerRegularity.ProAudioServerInput,
            AssignerRegularity.ProAudioServerSource,
            AssignerRegularity.JobSchedule,
            AssignerRegularity.Feature,
            AssignerRegularity.AlertSetup,
            AssignerRegularity.Reset,
            AssignerRegularity.ConfigModification,
            AssignerRegularity.NameAndSetting,
            AssignerRegularity.UiPortControl,
            AssignerRegularity.UiDeviceControl
        };

        /// <summary>
        /// The same sharing rules apply as for the regularity list. Most sections are a name with a
        /// Bank, Memory or Settings suffix, and the Ip-prefixed family sits at the end. MonitorBus
        /// and AlertReassignment have no such suffix. Membership is by exact value, so having a
        /// Memory entry for a section does not imply its Settings entry is present, or the reverse.
        /// </summary>
        public static readonly List<AutoSection> SupportedAutoSections = new List<AutoSection>
        {
            AutoSection.PathBank,
            AutoSection.PathMemory,
            AutoSection.PathSettings,
            AutoSection.AuxBank,
            AutoSection.SumGroupMemory,
            AutoSection.SumGroupSettings,
            AutoSection.OutputBank,
            AutoSection.DestinationMemory,
            AutoSection.DestinationSettings,
            AutoSection.SumAuxGroupMemory,
            AutoSection.SumAuxGroupSettings,
            AutoSection.OppositionGroupSettings,
            AutoSection.MonitorBus,
            AutoSection.MonitorDestinationSettings,
            AutoSection.CueBusSettings,
            AutoSection.InputBank,
            AutoSection.SourceMemory,
            AutoSection.SourceSettings,
            AutoSection.SpotLightBank,
            AutoSection.SpotLightMemory,
            AutoSection.AlertSourceMemory,
            AutoSection.AlertReassignment,
            AutoSection.StereoSumGroupMemory,
            AutoSection.StereoSumGroupSettings,
            AutoSection.StereoSourcePairSettings,
            AutoSection.LinkBank,
            AutoSection.LinkSettings,
            AutoSection.SurfaceMemory,
            AutoSection.SurfaceSettings,
            AutoSection.RouterMemory,
            AutoSection.RouterSettings,
            AutoSection.Destination11Settings,
            AutoSection.Destination51Settings,
            AutoSection.RemoteSourcePairMemory,
            AutoSection.RemoteSourcePairSettings,
            AutoSection.RemoteDestinationPairSettings,
            AutoSection.RemoteDestinationPairMemory,
            AutoSection.IpPathBank,
            AutoSection.IpPathMemory,
            AutoSection.IpPathSettings,
            AutoSection.IpSumGroupMemory,
            AutoSection.IpSumGroupSettings,
            AutoSection.IpOutputBank,
            AutoSection.IpDestinationMemory,
            AutoSection.IpDestinationSettings,
            AutoSection.IpSumAuxGroupMemory,
            AutoSection.IpSumAuxGroupSettings
        };
    }
}
