using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using PRIRORA.Options;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Routing lookup tables for the console's crosspoint matrix, plus a display sort key for bus
    /// kinds. Both tables are built once, and the one matching the console family is selected on
    /// first use of the class.
    /// </summary>
    public static class QueryCrossPoints
    {
        #region Private Fields

        /// <summary>
        /// Table used when the console belongs to the live family, where Dry variants of channels,
        /// stems, auxes and masters exist.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, QueryCrossPoint[]> liveFamilyCrossPoints;

        /// <summary>
        /// Table used for every console that is not in the live family.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, QueryCrossPoint[]> otherFamilyCrossPoints;

        /// <summary>
        /// One of the two tables above, fixed in the static constructor. All lookups go through
        /// this field.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, QueryCrossPoint[]> activeCrossPoints;

        #endregion Private Fields

        #region Static Constructors

        /// <summary>
        /// Builds both tables before any member is used. Within a key, the same target kind may
        /// appear twice: once with the key as source and once as destination, as with Stem under
        /// Stem. Lookups by target kind alone therefore cannot assume entries are unique, and the
        /// order of entries is kept in the array.
        /// </summary>
        static QueryCrossPoints()
        {
            // Each key is the kind shown on one axis, and each entry names a kind it meets on the
            // other axis. Where the key is the source of the route, the function id uses the key's
            // kind with (row, column) as given. Where the key is the destination, the id is named
            // after the key's route-in function and uses the other kind, with row and column
            // swapped. This way a crosspoint looked up from either side yields the same id. For
            // example, the Aux entry under Channel with (2, 7) and the Channel entry under Aux
            // with (7, 2) both give PerAuxRouteIn for Channel 2, Aux 7.
            liveFamilyCrossPoints = new Dictionary<AssignerRegularity, QueryCrossPoint[]>
            {
                [AssignerRegularity.Channel] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.Aux, (row, column) => new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.Channel, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryAux, (row, column) => new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.Channel, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Stem, (row, column) => new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.Channel, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryStem, (row, column) => new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.Channel, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Master, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Channel, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryMaster, (row, column) => new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.Channel, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.FaderGroup, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.Channel, row, column, AssignerFunctionLocation.Local))
                },
                [AssignerRegularity.DryChannel] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.Aux, (row, column) => new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.DryChannel, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryAux, (row, column) => new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.DryChannel, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Stem, (row, column) => new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.DryChannel, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryStem, (row, column) => new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.DryChannel, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Master, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.DryChannel, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryMaster, (row, column) => new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.DryChannel, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.FaderGroup, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.DryChannel, row, column, AssignerFunctionLocation.Local))
                },
                [AssignerRegularity.Aux] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.Master, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Aux, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryMaster, (row, column) => new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.Aux, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.FaderGroup, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.Aux, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Channel, (row, column) => new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.Channel, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryChannel, (row, column) => new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.DryChannel, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Stem, (row, column) => new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.Stem, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryStem, (row, column) => new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.DryStem, column, row, AssignerFunctionLocation.Local))
                },
                [AssignerRegularity.DryAux] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.Master, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.DryAux, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryMaster, (row, column) => new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.DryAux, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.FaderGroup, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.DryAux, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Channel, (row, column) => new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.Channel, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryChannel, (row, column) => new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.DryChannel, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Stem, (row, column) => new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.Stem, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryStem, (row, column) => new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.DryStem, column, row, AssignerFunctionLocation.Local))
                },
                [AssignerRegularity.Stem] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.Aux, (row, column) => new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.Stem, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryAux, (row, column) => new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.Stem, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Stem, (row, column) => new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.Stem, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryStem, (row, column) => new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.Stem, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Master, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Stem, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryMaster, (row, column) => new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.Stem, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.FaderGroup, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.Stem, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Channel, (row, column) => new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.Channel, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryChannel, (row, column) => new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.DryChannel, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Stem, (row, column) => new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.Stem, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryStem, (row, column) => new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.DryStem, column, row, AssignerFunctionLocation.Local))
                },
                [AssignerRegularity.DryStem] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.Aux, (row, column) => new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.DryStem, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryAux, (row, column) => new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.DryStem, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Stem, (row, column) => new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.DryStem, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryStem, (row, column) => new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.DryStem, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Master, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.DryStem, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryMaster, (row, column) => new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.DryStem, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.FaderGroup, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.DryStem, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Channel, (row, column) => new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.Channel, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryChannel, (row, column) => new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.DryChannel, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Stem, (row, column) => new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.Stem, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryStem, (row, column) => new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.DryStem, column, row, AssignerFunctionLocation.Local))
                },
                [AssignerRegularity.Master] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.FaderGroup, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.Master, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Channel, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Channel, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryChannel, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.DryChannel, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Aux, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Aux, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryAux, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.DryAux, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Stem, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Stem, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryStem, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.DryStem, column, row, AssignerFunctionLocation.Local))
                },
                [AssignerRegularity.DryMaster] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.FaderGroup, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.DryMaster, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Channel, (row, column) => new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.Channel, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryChannel, (row, column) => new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.DryChannel, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Aux, (row, column) => new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.Aux, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryAux, (row, column) => new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.DryAux, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Stem, (row, column) => new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.Stem, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryStem, (row, column) => new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.DryStem, column, row, AssignerFunctionLocation.Local))
                },
                [AssignerRegularity.FaderGroup] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.Channel, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.Channel, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryChannel, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.DryChannel, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Aux, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.Aux, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryAux, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.DryAux, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Stem, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.Stem, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryStem, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.DryStem, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Master, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.Master, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryMaster, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.DryMaster, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.DryFaderGroup, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.DryFaderGroup, column, row, AssignerFunctionLocation.Local))
                }
            };
            // This table covers the other console family. It has no Dry kinds, and it adds
            // TrackBus and MixMinus as route destinations. The same rule applies for swapping row
            // and column when the key is the destination.
            otherFamilyCrossPoints = new Dictionary<AssignerRegularity, QueryCrossPoint[]>
            {
                [AssignerRegularity.Channel] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.Aux, (row, column) => new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.Channel, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Stem, (row, column) => new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.Channel, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Master, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Channel, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.TrackBus, (row, column) => new NetworkFunctionId("PerTrackBusRouteIn", AssignerRegularity.Channel, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.MixMinus, (row, column) => new NetworkFunctionId("PerMixMinusRouteIn", AssignerRegularity.Channel, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.FaderGroup, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.Channel, row, column, AssignerFunctionLocation.Local))
                },
                [AssignerRegularity.Aux] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.FaderGroup, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.Aux, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Channel, (row, column) => new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.Channel, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Stem, (row, column) => new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.Stem, column, row, AssignerFunctionLocation.Local))
                },
                [AssignerRegularity.Stem] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.Aux, (row, column) => new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.Stem, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Stem, (row, column) => new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.Stem, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Master, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Stem, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.TrackBus, (row, column) => new NetworkFunctionId("PerTrackBusRouteIn", AssignerRegularity.Stem, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.MixMinus, (row, column) => new NetworkFunctionId("PerMixMinusRouteIn", AssignerRegularity.Stem, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.FaderGroup, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.Stem, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Channel, (row, column) => new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.Channel, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Stem, (row, column) => new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.Stem, column, row, AssignerFunctionLocation.Local))
                },
                [AssignerRegularity.Master] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.FaderGroup, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.Master, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Channel, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Channel, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Stem, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.Stem, column, row, AssignerFunctionLocation.Local))
                },
                [AssignerRegularity.TrackBus] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.FaderGroup, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.TrackBus, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Channel, (row, column) => new NetworkFunctionId("PerTrackBusRouteIn", AssignerRegularity.Channel, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Stem, (row, column) => new NetworkFunctionId("PerTrackBusRouteIn", AssignerRegularity.Stem, column, row, AssignerFunctionLocation.Local))
                },
                [AssignerRegularity.MixMinus] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.FaderGroup, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.MixMinus, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Channel, (row, column) => new NetworkFunctionId("PerMixMinusRouteIn", AssignerRegularity.Channel, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Stem, (row, column) => new NetworkFunctionId("PerMixMinusRouteIn", AssignerRegularity.Stem, column, row, AssignerFunctionLocation.Local))
                },
                [AssignerRegularity.FaderGroup] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.FaderGroup, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.FaderGroup, row, column, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Channel, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.Channel, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Aux, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.Aux, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Stem, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.Stem, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.Master, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.Master, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.TrackBus, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.TrackBus, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.MixMinus, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.MixMinus, column, row, AssignerFunctionLocation.Local)),
                    new QueryCrossPoint(AssignerRegularity.FaderGroup, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.FaderGroup, column, row, AssignerFunctionLocation.Local))
                }
            };
            // The family is read only once, when the type initialiser runs on first access. A
            // later change to Options.Options.IsLiveFamily does not switch tables. Both
            // dictionaries are always built, even though only one is used. If anything here
            // throws, every later use of this class fails with a TypeInitializationException.
            activeCrossPoints = Options.Options.IsLiveFamily ? liveFamilyCrossPoints : otherFamilyCrossPoints;
        }

        #endregion Static Constructors

        #region Public Methods

        /// <summary>
        /// Returns the crosspoint entries for one kind in the active family, in table order. The
        /// order can matter for how they are listed.
        /// </summary>
        public static QueryCrossPoint[] Crosspoints(AssignerRegularity regularity)
        {
            // The out variable holds the entry array, despite its name.
            if (activeCrossPoints.TryGetValue(regularity, out var name))
            {
                // The same array instance is returned on every call. Anything written into it
                // changes the shared table for all later callers.
                return name;
            }
            // Kinds with no entry in the active table return null rather than an empty array, so
            // callers must check for null. DryFaderGroup has no entry in either table. TrackBus
            // and MixMinus have no entry in the live family table, and the Dry kinds have none in
            // the other table.
            return null;
        }

        /// <summary>
        /// Builds a sort key from the kind and the item's index within that kind. Smaller keys come
        /// first.
        /// </summary>
        public static int Order(AssignerRegularity regularity, int regular)
        {
            // Any kind not listed in the switch keeps rank 20, so it sorts after every listed
            // kind. For example, index 0 of such a kind gives 20480.
            int rank = 20;
            // The ranks fix the display order: channels, then stems, then auxes, then masters,
            // with each Dry variant directly after its plain kind. Track buses, mix-minus buses
            // and fader groups follow. Changing a rank reorders every list sorted by this key.
            switch (regularity)
            {
                // Rank 1, the lowest, so channels always sort first.
                case AssignerRegularity.Channel:
                    rank = 1;
                    break;
                case AssignerRegularity.DryChannel:
                    rank = 2;
                    break;
                case AssignerRegularity.Stem:
                    rank = 3;
                    break;
                case AssignerRegularity.DryStem:
                    rank = 4;
                    break;
                case AssignerRegularity.Aux:
                    rank = 5;
                    break;
                case AssignerRegularity.DryAux:
                    rank = 6;
                    break;
                case AssignerRegularity.Master:
                    rank = 7;
                    break;
                case AssignerRegularity.DryMaster:
                    rank = 8;
                    break;
                case AssignerRegularity.TrackBus:
                    rank = 9;
                    break;
                case AssignerRegularity.MixMinus:
                    rank = 10;
                    break;
                case AssignerRegularity.FaderGroup:
                    rank = 11;
                    break;
                // The highest listed rank. Kinds not named here still sort after it, with the
                // default rank of 20.
                case AssignerRegularity.DryFaderGroup:
                    rank = 12;
                    break;
            }
            // The rank sits above bit 10 and the index is added below it, so all items of one kind
            // sort together and by index within their kind. For example, Stem index 5 gives (3 <<
            // 10) + 5 = 3077, and Aux index 0 gives 5120. This only holds while regular stays in 0
            // to 1023. A negative index, or one of 1024 or more, spills into the neighbouring rank
            // and breaks the grouping.
            return (rank << 10) + regular;
        }

        #endregion Public Methods
    }
}
