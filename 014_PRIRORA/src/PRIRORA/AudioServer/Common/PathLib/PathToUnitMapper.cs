/*
 * Lookup from a path's regularity and regular to the key of the unit, and separately of the unit
 * type, that the path belongs to. Both maps are written by the two Register methods and read by
 * the two Get methods under one shared lock. CentreSectionStore reads them to pick the centre
 * section that owns a path.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.Common.PathLib
{
    // Mapping from a Path's Regularity/Regular to the Regularity/Regular of
    // an actual physical unit, and not always the same unit... consider dynamic i/o
    public class PathToUnitMapper : Singleton<PathToUnitMapper>
    {
        /// <summary>
        /// Path key to unit-type key; consulted after the per-unit map when resolving a path.
        /// </summary>
        private readonly Dictionary<RegularAndRegularity, RegularAndRegularity> m_PathToUnitTypeRegularityAndRegularCache =
            new Dictionary<RegularAndRegularity, RegularAndRegularity>();
        /// <summary>
        /// Path key to unit key; the most specific mapping, tried first by CentreSectionStore.
        /// </summary>
        private readonly Dictionary<RegularAndRegularity, RegularAndRegularity> m_PathToUnitRegularityAndRegularCache =
            new Dictionary<RegularAndRegularity, RegularAndRegularity>();

        private readonly object m_rootLock = new object();

        public PathToUnitMapper()
        {
        }

        public void RegisterUnitTypeRegularityRegularForPathRegularityRegular(AssignerRegularity pathRegularity, int pathRegular,
                                                                              AssignerRegularity unitTypeRegularity,
                                                                              int unitTypeRegular)
        {
            lock (m_rootLock)
            {
                // Indexer assignment, so registering the same path again replaces the earlier unit
                // type rather than failing.
                m_PathToUnitTypeRegularityAndRegularCache[new RegularAndRegularity(pathRegularity, pathRegular)] =
                    new RegularAndRegularity(unitTypeRegularity, unitTypeRegular);
            }
        }

        public void RegisterUnitRegularityRegularForPathRegularityRegular(AssignerRegularity pathRegularity, int pathRegular,
                                                                          AssignerRegularity unitRegularity, int unitRegular)
        {
            lock (m_rootLock)
            {
                // Replaces any earlier unit for this path, so a path can be remapped and the
                // latest registration wins.
                m_PathToUnitRegularityAndRegularCache[new RegularAndRegularity(pathRegularity, pathRegular)] =
                    new RegularAndRegularity(unitRegularity, unitRegular);
            }
        }

        public RegularAndRegularity GetUnitTypeRegularityRegularForPath(AssignerRegularity pathRegularity, int pathRegular)
        {
            RegularAndRegularity result;
            lock (m_rootLock)
            {
                // A fresh key is built for the lookup, so matching depends on RegularAndRegularity
                // comparing by value.
                m_PathToUnitTypeRegularityAndRegularCache.TryGetValue(new RegularAndRegularity(pathRegularity, pathRegular),
                                                                      out result);
            }
            return result;
        }

        public RegularAndRegularity GetUnitRegularityRegularForPath(AssignerRegularity pathRegularity, int pathRegular)
        {
            RegularAndRegularity result;
            lock (m_rootLock)
            {
                // Returns null when the path has no unit registered, which lets the caller fall
                // back to the unit-type map.
                m_PathToUnitRegularityAndRegularCache.TryGetValue(new RegularAndRegularity(pathRegularity, pathRegular),
                                                                  out result);
            }
            return result;
        }
    }
}
