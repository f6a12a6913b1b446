/*
 * Holds two fixed tables that say, for each kind of regularity, which other regularities it
 * crosses with and how to build the NetworkFunctionId of the function at each cross point. The
 * class chooses one of the two tables once, when it is first used, from
 * Options.Options.IsLiveFamily. Each QueryCrossPoint pairs a target regularity with a delegate
 * that takes a row index and a column index and returns the function id for that cell. Crosspoints
 * gives callers the chosen table's array for one regularity, or null. Order is separate from the
 * tables: it builds an integer sort key that groups items by regularity kind first and by their
 * index within that kind second.
 */
using System.Collections.Generic;

using PRIRORA.NetworkTypes;
using Options;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Static and stateless after type initialization: both tables and the active selection are
    /// built in the static constructor and never written again by the code here, so every call to
    /// Crosspoints returns arrays from the same table.
    /// </summary>
    public static class QueryCrossPoints
    {
        #region Private Fields

        /// <summary>
        /// Table used when the live family option is on. Its nine keys are PerChan, PerDryChan,
        /// PerAux, PerDryAux, PerStem, PerDryStem, PerMaster, PerDryMaster and PerVca, so every dry
        /// regularity except PerDryVca has its own entry. PerTrackBus, PerMixMinus and PerDryVca
        /// are not keys here, so Crosspoints returns null for them while this table is active.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, QueryCrossPoint[]> liveFamilyCrossPoints;

        /// <summary>
        /// Table used when the live family option is off. Its seven keys are PerChan, PerAux,
        /// PerStem, PerMaster, PerTrackBus, PerMixMinus and PerVca. It has no dry regularities at
        /// all, either as keys or as targets, and it is the only table that knows PerTrackBus and
        /// PerMixMinus.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, QueryCrossPoint[]> otherFamilyCrossPoints;

        /// <summary>
        /// Holds a reference to one of the two tables above, not a copy; which one is fixed by the
        /// static constructor and does not follow later changes to the option.
        /// </summary>
        private static readonly Dictionary<AssignerRegularity, QueryCrossPoint[]> activeCrossPoints;

        #endregion Private Fields

        #region Static Constructors

        /// <summary>
        /// Runs once, before the first access to any member of this class, so
        /// Options.Options.IsLiveFamily must already hold its final value by then. Both tables are
        /// always built, even though only one of them can become active.
        /// </summary>
        static QueryCrossPoints()
        {
            // Every delegate in both tables passes AssignerFunctionLocation.Here. Entries come in
            // two orientations. When the key regularity owns the routing function, the delegate
            // passes the key regularity and the indices as (row, column). When the target owns it,
            // the delegate passes the target regularity and swaps to (column, row). Both sides of
            // a crossing therefore name the same function: the PerChan entry for PerAux with row
            // 3, column 7 gives ("PerAuxRouteIn", PerChan, 3, 7), and the PerAux entry for PerChan
            // with row 7, column 3 gives that same id. Crossings with PerVca always use
            // "FaderGrouping".
            liveFamilyCrossPoints = new Dictionary<AssignerRegularity, QueryCrossPoint[]>
            {
                [AssignerRegularity.PerChan] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.PerAux, (row, column) => new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.PerChan, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryAux, (row, column) => new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.PerChan, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerStem, (row, column) => new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.PerChan, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryStem, (row, column) => new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.PerChan, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerMaster, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.PerChan, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryMaster, (row, column) => new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.PerChan, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerVca, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerChan, row, column, AssignerFunctionLocation.Here))
                },
                [AssignerRegularity.PerDryChan] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.PerAux, (row, column) => new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.PerDryChan, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryAux, (row, column) => new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.PerDryChan, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerStem, (row, column) => new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.PerDryChan, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryStem, (row, column) => new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.PerDryChan, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerMaster, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.PerDryChan, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryMaster, (row, column) => new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.PerDryChan, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerVca, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerDryChan, row, column, AssignerFunctionLocation.Here))
                },
                [AssignerRegularity.PerAux] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.PerMaster, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.PerAux, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryMaster, (row, column) => new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.PerAux, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerVca, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerAux, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerChan, (row, column) => new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.PerChan, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryChan, (row, column) => new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.PerDryChan, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerStem, (row, column) => new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.PerStem, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryStem, (row, column) => new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.PerDryStem, column, row, AssignerFunctionLocation.Here))
                },
                [AssignerRegularity.PerDryAux] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.PerMaster, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.PerDryAux, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryMaster, (row, column) => new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.PerDryAux, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerVca, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerDryAux, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerChan, (row, column) => new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.PerChan, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryChan, (row, column) => new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.PerDryChan, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerStem, (row, column) => new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.PerStem, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryStem, (row, column) => new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.PerDryStem, column, row, AssignerFunctionLocation.Here))
                },
                [AssignerRegularity.PerStem] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.PerAux, (row, column) => new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.PerStem, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryAux, (row, column) => new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.PerStem, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerStem, (row, column) => new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.PerStem, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryStem, (row, column) => new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.PerStem, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerMaster, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.PerStem, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryMaster, (row, column) => new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.PerStem, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerVca, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerStem, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerChan, (row, column) => new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.PerChan, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryChan, (row, column) => new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.PerDryChan, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerStem, (row, column) => new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.PerStem, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryStem, (row, column) => new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.PerDryStem, column, row, AssignerFunctionLocation.Here))
                },
                [AssignerRegularity.PerDryStem] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.PerAux, (row, column) => new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.PerDryStem, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryAux, (row, column) => new NetworkFunctionId("PerDryAuxRouteIn", AssignerRegularity.PerDryStem, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerStem, (row, column) => new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.PerDryStem, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryStem, (row, column) => new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.PerDryStem, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerMaster, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.PerDryStem, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryMaster, (row, column) => new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.PerDryStem, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerVca, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerDryStem, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerChan, (row, column) => new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.PerChan, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryChan, (row, column) => new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.PerDryChan, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerStem, (row, column) => new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.PerStem, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryStem, (row, column) => new NetworkFunctionId("PerDryStemRouteIn", AssignerRegularity.PerDryStem, column, row, AssignerFunctionLocation.Here))
                },
                [AssignerRegularity.PerMaster] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.PerVca, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerMaster, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerChan, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.PerChan, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryChan, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.PerDryChan, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerAux, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.PerAux, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryAux, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.PerDryAux, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerStem, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.PerStem, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryStem, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.PerDryStem, column, row, AssignerFunctionLocation.Here))
                },
                [AssignerRegularity.PerDryMaster] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.PerVca, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerDryMaster, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerChan, (row, column) => new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.PerChan, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryChan, (row, column) => new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.PerDryChan, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerAux, (row, column) => new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.PerAux, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryAux, (row, column) => new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.PerDryAux, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerStem, (row, column) => new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.PerStem, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryStem, (row, column) => new NetworkFunctionId("PerDryMasterRouteIn", AssignerRegularity.PerDryStem, column, row, AssignerFunctionLocation.Here))
                },
                [AssignerRegularity.PerVca] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.PerChan, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerChan, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryChan, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerDryChan, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerAux, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerAux, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryAux, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerDryAux, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerStem, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerStem, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryStem, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerDryStem, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerMaster, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerMaster, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryMaster, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerDryMaster, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerDryVca, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerDryVca, column, row, AssignerFunctionLocation.Here))
                }
            };
            // Same two-orientation scheme as the live table, limited to non-dry regularities plus
            // PerTrackBus and PerMixMinus. PerChan and PerStem route into PerAux, PerStem,
            // PerMaster, PerTrackBus, PerMixMinus and PerVca. PerAux, PerMaster, PerTrackBus and
            // PerMixMinus each hold three entries: their own "FaderGrouping" toward PerVca, and
            // swapped entries that name the routing function owned by PerChan or PerStem. The
            // PerStem array lists PerStem twice, once per orientation, and the PerVca array does
            // the same with PerVca, so a stem-to-stem or VCA-to-VCA query gets both ids.
            otherFamilyCrossPoints = new Dictionary<AssignerRegularity, QueryCrossPoint[]>
            {
                [AssignerRegularity.PerChan] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.PerAux, (row, column) => new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.PerChan, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerStem, (row, column) => new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.PerChan, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerMaster, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.PerChan, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerTrackBus, (row, column) => new NetworkFunctionId("PerTrackBusRouteIn", AssignerRegularity.PerChan, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerMixMinus, (row, column) => new NetworkFunctionId("PerMixMinusRouteIn", AssignerRegularity.PerChan, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerVca, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerChan, row, column, AssignerFunctionLocation.Here))
                },
                [AssignerRegularity.PerAux] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.PerVca, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerAux, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerChan, (row, column) => new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.PerChan, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerStem, (row, column) => new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.PerStem, column, row, AssignerFunctionLocation.Here))
                },
                [AssignerRegularity.PerStem] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.PerAux, (row, column) => new NetworkFunctionId("PerAuxRouteIn", AssignerRegularity.PerStem, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerStem, (row, column) => new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.PerStem, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerMaster, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.PerStem, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerTrackBus, (row, column) => new NetworkFunctionId("PerTrackBusRouteIn", AssignerRegularity.PerStem, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerMixMinus, (row, column) => new NetworkFunctionId("PerMixMinusRouteIn", AssignerRegularity.PerStem, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerVca, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerStem, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerChan, (row, column) => new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.PerChan, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerStem, (row, column) => new NetworkFunctionId("PerStemRouteIn", AssignerRegularity.PerStem, column, row, AssignerFunctionLocation.Here))
                },
                [AssignerRegularity.PerMaster] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.PerVca, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerMaster, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerChan, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.PerChan, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerStem, (row, column) => new NetworkFunctionId("PerMasterRouteIn", AssignerRegularity.PerStem, column, row, AssignerFunctionLocation.Here))
                },
                [AssignerRegularity.PerTrackBus] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.PerVca, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerTrackBus, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerChan, (row, column) => new NetworkFunctionId("PerTrackBusRouteIn", AssignerRegularity.PerChan, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerStem, (row, column) => new NetworkFunctionId("PerTrackBusRouteIn", AssignerRegularity.PerStem, column, row, AssignerFunctionLocation.Here))
                },
                [AssignerRegularity.PerMixMinus] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.PerVca, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerMixMinus, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerChan, (row, column) => new NetworkFunctionId("PerMixMinusRouteIn", AssignerRegularity.PerChan, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerStem, (row, column) => new NetworkFunctionId("PerMixMinusRouteIn", AssignerRegularity.PerStem, column, row, AssignerFunctionLocation.Here))
                },
                [AssignerRegularity.PerVca] = new QueryCrossPoint[]
                {
                    new QueryCrossPoint(AssignerRegularity.PerVca, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerVca, row, column, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerChan, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerChan, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerAux, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerAux, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerStem, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerStem, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerMaster, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerMaster, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerTrackBus, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerTrackBus, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerMixMinus, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerMixMinus, column, row, AssignerFunctionLocation.Here)),
                    new QueryCrossPoint(AssignerRegularity.PerVca, (row, column) => new NetworkFunctionId("FaderGrouping", AssignerRegularity.PerVca, column, row, AssignerFunctionLocation.Here))
                }
            };
            // Chooses the table exactly once. Setting the option after this point leaves
            // Crosspoints answering from the table chosen here.
            activeCrossPoints = Options.Options.IsLiveFamily ? liveFamilyCrossPoints : otherFamilyCrossPoints;
        }

        #endregion Static Constructors

        #region Public Methods

        /// <summary>
        /// Returns the cross-point list that a regularity has in the active table. The array
        /// returned is the stored one itself, so a caller that writes into it changes what every
        /// later call for that regularity sees. Callers must handle a null result.
        /// </summary>
        public static QueryCrossPoint[] Crosspoints(AssignerRegularity regularity)
        {
            // A single dictionary lookup; the out variable receives the stored QueryCrossPoint
            // array for the key, not a name.
            if (activeCrossPoints.TryGetValue(regularity, out var name))
            {
                return name;
            }
            // Reached for any regularity that is not a key of the active table. Examples are
            // PerDryVca under either option, PerTrackBus and PerMixMinus when the live family
            // option is on, and every dry regularity when it is off.
            return null;
        }

        /// <summary>
        /// Builds a sort key in which the regularity kind dominates and the index regular breaks
        /// ties within a kind. The rank comes from the switch and fills the bits from bit 10
        /// upward, and regular is added below it. Order does not read the active table, so the keys
        /// are the same under either option.
        /// </summary>
        public static int Order(AssignerRegularity regularity, int regular)
        {
            // Fallback rank for any regularity the switch does not list. It is higher than every
            // listed rank, so such items sort after all the ranked kinds.
            int rank = 20;
            // Ranks run from 1 to 12 in this order: channels, stems, auxes, masters, track buses,
            // mix-minus and VCAs, with each dry variant directly after its plain form. Stems sort
            // before auxes even though the tables list auxes first, so keep the two orders apart
            // when editing either one.
            switch (regularity)
            {
                case AssignerRegularity.PerChan:
                    rank = 1;
                    break;
                case AssignerRegularity.PerDryChan:
                    rank = 2;
                    break;
                case AssignerRegularity.PerStem:
                    rank = 3;
                    break;
                case AssignerRegularity.PerDryStem:
                    rank = 4;
                    break;
                case AssignerRegularity.PerAux:
                    rank = 5;
                    break;
                case AssignerRegularity.PerDryAux:
                    rank = 6;
                    break;
                case AssignerRegularity.PerMaster:
                    rank = 7;
                    break;
                case AssignerRegularity.PerDryMaster:
                    rank = 8;
                    break;
                // PerTrackBus and PerMixMinus are keys only in the table used when the live family
                // option is off, but they still get fixed ranks here, because ranking ignores
                // which table is active.
                case AssignerRegularity.PerTrackBus:
                    rank = 9;
                    break;
                case AssignerRegularity.PerMixMinus:
                    rank = 10;
                    break;
                case AssignerRegularity.PerVca:
                    rank = 11;
                    break;
                // PerDryVca is not a key in either table and appears only as a target in the live
                // table's PerVca array, yet it still gets its own rank, just above PerVca.
                case AssignerRegularity.PerDryVca:
                    rank = 12;
                    break;
            }
            // Shifting by 10 multiplies the rank by 1024. For example, PerAux with regular 4 gives
            // 5 * 1024 + 4 = 5124, and PerMaster with regular 0 gives 7 * 1024 = 7168, so every
            // aux key sorts below every master key. An unranked regularity with regular 2 gives 20
            // * 1024 + 2 = 20482. Each rank's keys stay inside their own band only while regular
            // is between 0 and 1023: PerChan with regular 1024 gives 2048, the same key as
            // PerDryChan with regular 0.
            return (rank << 10) + regular;
        }

        #endregion Public Methods
    }
}
