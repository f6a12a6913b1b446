/*
 * Fixes two processing orders as static lists: RegularityOrder ranks 62 assigner regularities,
 * with no repeats, in the order they are handled, and SectionOrder ranks the auto-configuration
 * sections of the block diagram. Nothing here iterates the lists. A caller reads them by index or
 * in enumeration order, so an entry's position is its rank. Both fields are initialised once,
 * before the type is first used, and are shared by every caller. Because readonly only stops the
 * field being reassigned, any code that adds, removes or reorders entries changes the order for
 * all users.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace ViewModel {
    /// <summary>
    /// Holds no instance state: every member except the empty constructor is static, so the lists
    /// are reached through the type itself. The class is internal, so its public fields are
    /// reachable only from code in the same assembly.
    /// </summary>
    internal class AutoConfigOrder {

        /// <summary>
        /// Does nothing, because an instance has no fields to set up and the static lists are
        /// initialised independently of any instance.
        /// </summary>
        public AutoConfigOrder() { }

        #region Declarations

        /// <summary>Regularities in the order in which they are handled.</summary>
        public static readonly List<AssignerRegularity> RegularityOrder
            = new List<AssignerRegularity>
            {
                AssignerRegularity.GangOut,
                AssignerRegularity.UtilityOut,
                AssignerRegularity.MonitorA,
                AssignerRegularity.MonitorB,
                AssignerRegularity.PerAux,
                AssignerRegularity.AdhocOut,
                AssignerRegularity.MonitorBridge,
                AssignerRegularity.MonitorAlt,
                AssignerRegularity.NetworkInput,
                AssignerRegularity.NetworkInputBypassDelay,
                AssignerRegularity.CustomInput,
                AssignerRegularity.CustomInputBypassDelay,
                AssignerRegularity.GangReturn,
                AssignerRegularity.UtilityReturn,
                AssignerRegularity.MonitorReturnA,
                AssignerRegularity.MonitorReturnB,
                AssignerRegularity.BridgeOut,
                AssignerRegularity.BridgeReturn,
                AssignerRegularity.MonitorReturnBridge,
                AssignerRegularity.AdhocReturn,
                AssignerRegularity.MonitorOut,
                AssignerRegularity.Insert,
                AssignerRegularity.InsertBypassDelay,
                AssignerRegularity.Direct,
                AssignerRegularity.DirectLeft,
                AssignerRegularity.DirectRight,
                AssignerRegularity.MadiInbound,
                AssignerRegularity.MadiOutbound,
                AssignerRegularity.MadiOutput,
                AssignerRegularity.MadiReturn,
                AssignerRegularity.AuxReturn,
                AssignerRegularity.DirectPort16,
                AssignerRegularity.MadiBridgeOutbound,
                AssignerRegularity.MadiBridgeReturn,
                AssignerRegularity.MadiBridgeLink,
                AssignerRegularity.MadiBridgeInbound,
                AssignerRegularity.MadiLink,
                AssignerRegularity.PerNetworkIOCard,
                AssignerRegularity.DantePrimaryMainTransmit,
                AssignerRegularity.DanteSecondaryMainTransmit,
                AssignerRegularity.DanteMainReceive,
                AssignerRegularity.PerRackObject,
                AssignerRegularity.MixSurround,
                AssignerRegularity.Input,
                AssignerRegularity.InputLeft,
                AssignerRegularity.InputRight,
                AssignerRegularity.InputSurround,
                AssignerRegularity.Utility,
                AssignerRegularity.UtilityBypassDelay,
                AssignerRegularity.DanteAux,
                AssignerRegularity.DanteAuxReturn,
                AssignerRegularity.DirectSurround,
                AssignerRegularity.DirectSurroundReturn,
                AssignerRegularity.InsertReturn,
                AssignerRegularity.InsertReturnBypassDelay,
                AssignerRegularity.MonitorComparison,
                AssignerRegularity.SplitMonitor,
                AssignerRegularity.PerTalkbackChan,
                AssignerRegularity.Oscillator,
                AssignerRegularity.CustomInputReturn,
                AssignerRegularity.MadiDantePrimaryOutbound,
                AssignerRegularity.MadiDanteSecondaryOutbound
            };

        /// <summary>
        /// Holds 47 sections, with the setup steps placed among the work steps rather than only at
        /// the ends. ConfigureSetupLists and PerformConfiguration come 32nd and 33rd, after the
        /// first three highlight sections and the gang, aux, utility-reassign, monitor-reassign,
        /// control-signal, direct-mix and split-monitor sections. The monitor, direct and insert
        /// highlights, utility control signals, internal mixes, MADI and Dante sections follow
        /// PerformConfiguration, and ClearSetupLists then CompleteConfiguration close the list.
        /// Moving an entry across PerformConfiguration therefore puts it on the other side of that
        /// step.
        /// </summary>
        public static readonly List<AutoSection> SectionOrder         // Groups of sections of block diagram in order of priority
            = new List<AutoSection>
              {
                  AutoSection.highlightOutputs,  // Metering network outputs
                  AutoSection.highlightInputs,  //Focus the metering on the network input blocks
                  AutoSection.highlightUtility,  // Gains controls
                  AutoSection.internalGangMixInputs,  // Gang internal routings
                  AutoSection.assignGangInputControlSignals, // Gang input control signal connections
                  AutoSection.assignGangInputMuteControlSignals, // Gang input mute control signal connections
                  AutoSection.assignGangTrimControlSignals, // Gang trim mapped signals
                  AutoSection.assignGangInputFaderControlSignals, // Gang input fader control signal connections
                  AutoSection.assignGangOutputControlSignals, // Gang output control signal connections
                  AutoSection.assignAuxOutputLFControlSignals, // Aux output left/front control signal connections
                  AutoSection.assignAuxOutputRFControlSignals, // Aux output right/front control signal connections
                  AutoSection.assignAuxOutputControlSignals, // Aux output (centre or mono) control signal connections
                  AutoSection.assignAuxReturnControlSignals, // Aux return control signal connections
                  AutoSection.assignAuxInputFaderControlSignals, // Aux input (centre or mono) control signal connections
                  AutoSection.assignAuxInputMuteControlSignals, // Aux input mute control signal connections
                  AutoSection.internalAuxMixInputLF, // Assign Aux LF output to LF input
                  AutoSection.internalAuxMixInputRF, // Assign Aux RF output to RF input
                  AutoSection.internalAuxMixInput, // Assign Aux output (centre or mono) to input
                  AutoSection.reAssignUtilityOut,
                  AutoSection.reAssignUtilityReturn,
                  AutoSection.reassignMonitorOutputs,  // Reassign 5.1 source to monitoring
                  AutoSection.assignNetworkInputControlSignals,
                  AutoSection.assignInsertControlSignals,
                  AutoSection.assignMonitorOutputControlSignals,
                  AutoSection.assignDirectSignalPath,
                  AutoSection.internalDirectMix,
                  AutoSection.internalDirectLeftMix,
                  AutoSection.internalDirectRightMix,
                  AutoSection.internalDirectPort16Mix,
                  AutoSection.monitorComparison,
                  AutoSection.splitMonitor,
                  AutoSection.ConfigureSetupLists,
                  AutoSection.PerformConfiguration,
                  AutoSection.highlightMonitors,
                  AutoSection.highlightDirects,
                  AutoSection.highlightInserts,
                  AutoSection.assignUtilityControlSignals,
                  AutoSection.assignUtilityReturnControlSignals,
                  AutoSection.internalMonitorMix,
                  AutoSection.internalMonitorAltMix,
                  AutoSection.internalInsertMix,
                  AutoSection.internalUtilityMix,
                  AutoSection.assignMadiSignalPath,
                  AutoSection.assignMadiBridgeSignalPath,
                  AutoSection.assignDanteSignalPath,
                  AutoSection.ClearSetupLists,
                  AutoSection.CompleteConfiguration,
              };
        #endregion
    }
}
