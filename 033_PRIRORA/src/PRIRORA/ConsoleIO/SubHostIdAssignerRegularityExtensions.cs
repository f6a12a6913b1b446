using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConsoleIO
{
    /// <summary>
    /// Extension methods for the <see cref="AssignerRegularity"/> enum.
    /// </summary>
    public static class SubHostIdAssignerRegularityExtensions
    {
        #region Data members

        /// <summary>
        /// Not every regularity, nor every sub host, appears here. Gpi, Rensavia and Analogue have no
        /// regularity, so callers must check MapsToSubHostId or use the Try form. Each key appears
        /// only once; a duplicate key would make the type initialiser throw.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, SubHostID> SubHostIdsByAssignerRegularity =
            new Dictionary<AssignerRegularity, SubHostID>
                {
                    {
                        AssignerRegularity.PerChan,
                        SubHostID.Channel
                    },
                    {
                        AssignerRegularity.PerDryChan,
                        SubHostID.DryChannel
                    },
                    {
                        AssignerRegularity.PerAux,
                        SubHostID.Aux
                    },
                    {
                        AssignerRegularity.PerDryAux,
                        SubHostID.DryAux
                    },
                    {
                        AssignerRegularity.PerStem,
                        SubHostID.Stem
                    },
                    {
                        AssignerRegularity.PerDryStem,
                        SubHostID.DryStem
                    },
                    {
                        AssignerRegularity.PerMaster,
                        SubHostID.Master
                    },
                    {
                        AssignerRegularity.PerDryMaster,
                        SubHostID.DryMaster
                    },
                    {
                        AssignerRegularity.PerRackSlot,
                        SubHostID.EffectsRack
                    },
                    {
                        AssignerRegularity.PerVca,
                        SubHostID.Vca
                    },
                    {
                        AssignerRegularity.PerTalkbackChan,
                        SubHostID.Talkback
                    },
                    {
                        AssignerRegularity.PerSoloChan,
                        SubHostID.SoloChannel
                    },
                    {
                        AssignerRegularity.PerMatrixChan,
                        SubHostID.MatrixChannel
                    },
                    {
                        AssignerRegularity.PerMatrix,
                        SubHostID.Matrix
                    },
                    {
                        AssignerRegularity.PerAutomationCue,
                        SubHostID.Scene
                    },
                    {
                        AssignerRegularity.PerMadiCard,
                        SubHostID.Madi
                    },
                    {
                        AssignerRegularity.PerBlacklightCard,
                        SubHostID.Blacklight
                    },
                    {
                        AssignerRegularity.PerEffectsLoop,
                        SubHostID.EffectsLoop
                    },
                    {
                        AssignerRegularity.PerNetworkIOCard,
                        SubHostID.Dante
                    },
                    {
                        AssignerRegularity.PerTrackBus,
                        SubHostID.TrackBus
                    },
                    {
                        AssignerRegularity.PerMixMinus,
                        SubHostID.MixMinus
                    },
                    {
                        AssignerRegularity.PerAflBus,
                        SubHostID.AflBus
                    },
                    {
                        AssignerRegularity.PerPflBus,
                        SubHostID.PflBus
                    },
                    {
                        AssignerRegularity.PerToneBus,
                        SubHostID.ToneBus
                    },
                    {
                        AssignerRegularity.PerIdentBus,
                        SubHostID.IdentBus
                    },
                    {
                        AssignerRegularity.PerStudioMonitor,
                        SubHostID.StudioMonitor
                    },
                    {
                        AssignerRegularity.PerMonitorSection,
                        SubHostID.MonitorSection
                    },
                    {
                        AssignerRegularity.PerEvent,
                        SubHostID.Event
                    },
                    {
                        AssignerRegularity.PerSignalSwitcher,
                        SubHostID.SignalSwitcher
                    }
                };

        #endregion // Data members


        /// <summary>
        /// True if the assigner regularity maps to a sub host ID.
        /// </summary>
        /// <param name="regularity">The regularity.</param>
        /// <returns>True if has a corresponding sub host ID.</returns>
        public static bool MapsToSubHostId(this AssignerRegularity regularity)
        {
            return SubHostIdsByAssignerRegularity.ContainsKey(regularity);
        }

        /// <summary>
        /// Converts an assigner regularity to a sub host ID.
        /// </summary>
        /// <param name="regularity">The regularity.</param>
        /// <returns>Sub host ID.</returns>
        /// <exception cref="System.ArgumentOutOfRangeException">The requested regularity doesn't have an equivalent <see cref="SubHostID"/>.</exception>
        public static SubHostID ToSubHostId(this AssignerRegularity regularity)
        {
            SubHostID subHostId;
            if (SubHostIdsByAssignerRegularity.TryGetValue(regularity, out subHostId)) {
                return subHostId;
            }

            // An unmapped regularity throws instead of returning a default sub host ID.
            throw new ArgumentOutOfRangeException("regularity");
        }

        /// <summary>
        /// Safely attempts to convert an assigner regularity to a sub host ID.
        /// </summary>
        /// <param name="regularity">The regularity.</param>
        /// <param name="subHostId">Output sub host ID if one map be mapped.</param>
        /// <returns>True if a sub host ID was mapped, false if not.</returns>
        public static bool ToSubHostId(this AssignerRegularity regularity, out SubHostID subHostId)
        {
            // When there is no mapping, subHostId is set to default(SubHostID) and the method
            // returns false.
            return SubHostIdsByAssignerRegularity.TryGetValue(regularity, out subHostId);
        }
    }
}
