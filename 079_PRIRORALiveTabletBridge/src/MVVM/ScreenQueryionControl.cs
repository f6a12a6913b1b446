/*
 * Follows query results for one fixed regularity and regular pair and turns each into layer data
 * for an LED switch view model. The constructor registers UpdateQuery with the
 * TabletQueryBlockManager singleton. Every result is stored, its routed paths are ordered
 * stems-first or mains-first, and the order is handed to LayerDataHelper. New data is forwarded
 * through the layer-metadata delegate only while the control is selected. A press marks it
 * selected and sends the cached data through the screen-queried delegate. Both delegates always
 * get false for isFromMainFaders here.
 */
using System.Collections.Generic;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GraphicsAssignerLib.Query;
using PRIRORA.MeterSlotsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.DisplayUtils;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.LiveTabletBridge.MVVM
{
    public class ScreenQueryionControl : LedSwitchAssignerControlViewModel
    {
        public delegate void ScreenQueryedDelegate(List<LayerData> metadata, AssignerRegularity regularity, int regular, bool isFromMainFaders);
        public delegate void LayerMetadataChangeDelegate(List<LayerData> data, AssignerRegularity functionRegularity ,int indexInAux, bool isFromMainFaders);

        private LayerMetadataChangeDelegate m_onLayerMetadataChanged;
        private ScreenQueryedDelegate m_onScreenQueryed;
        private List<LayerData> m_localData;

        private readonly int m_numStrips;

        /// <summary>
        /// This fixed pair is passed back through both delegates so the receiver knows which query
        /// the data came from.
        /// </summary>
        private readonly AssignerRegularity m_queriedRegularity;
        private readonly int m_queriedRegular;
        /// <summary>
        /// Read on each GenerateResults; a change shows up only when results are generated again.
        /// </summary>
        public bool m_stemsFirst = false;
        private bool m_selected;

        /// <summary>
        /// The last result is kept so GenerateResults can rebuild layer data without a new query.
        /// </summary>
        private QueryResult m_theResult;

        public bool Selected
        {
            get { return m_selected; }
            set
            {
                if (m_selected == value) return;
                m_selected = value;
                OnPropertyChanged();
            }
        }

        public ScreenQueryionControl(RegularAndRegularity regularRegularity, LayerMetadataChangeDelegate layerMetaDelegate, int numStrips, ScreenQueryedDelegate mixSelDelegate)
        {
            m_onScreenQueryed = mixSelDelegate;
            m_onLayerMetadataChanged = layerMetaDelegate;
            m_numStrips = numStrips;
            m_queriedRegularity = regularRegularity.Regularity;
            m_queriedRegular = regularRegularity.Regular;

            // From here on, every query block update for this pair arrives in UpdateQuery.
            Singleton<TabletQueryBlockManager>.Instance.RequestQueryBlockUpdates(regularRegularity, UpdateQuery);
            m_selected = false;
        }


        /// <summary>
        /// Marks the control selected and forwards the cached data; before the first usable result
        /// nothing is sent.
        /// </summary>
        public void SendPressRelease()
        {
            Selected = true;
            if (m_localData != null)
                m_onScreenQueryed.Invoke(m_localData, m_queriedRegularity, m_queriedRegular, false);
        }

        internal void UpdateQuery(QueryResult queryResult)
        {
            m_theResult = queryResult;
            GenerateResults();
        }

        public void GenerateResults()
        {
            m_localData = GenerateQueryMetadata(m_theResult, m_numStrips, m_stemsFirst);

            // Only a selected control forwards data, and null data from GenerateQueryMetadata
            // sends nothing.
            if (Selected && m_localData != null)
                m_onLayerMetadataChanged?.Invoke(m_localData, m_queriedRegularity, m_queriedRegular, false);
        }

        private static List<LayerData> GenerateQueryMetadata(QueryResult queryResult, int numStrips, bool bStemsFirst)
        {
            // No strips or no result yields null, which stops both delegates from firing.
            if (numStrips <= 0 || queryResult == null)
            {
                return null;
            }

            int numStems = queryResult.RoutedPathsIn.Count;

            // Reorder the RoutedPaths using the desired layout by looping through and adding only the elements that match
            // the stemsFirst state.  First time through, we add the elements that match, then we add again the elements
            // that are the opposite of the stemsFirst state
            List<RegularAndRegularity> RoutedPathsout = new List<RegularAndRegularity>();
            // With paths [main A, stem B, main C] and stemsFirst false, the test is 1: pass 0 adds
            // mains A and C, pass 1 adds stem B, giving A, C, B. With true, the order is B, A, C.
            int stemsFirstTest = bStemsFirst ? 0 : 1;
            for (int pass = 0; pass < 2; pass++)
            {
                for (int i = 0; i < queryResult.RoutedPathsIn.Count; i++)
                {
                    if (queryResult.RoutedPathsIn.Values[i].Regularity == AssignerRegularity.PerStem || queryResult.RoutedPathsIn.Values[i].Regularity == AssignerRegularity.PerDryStem)
                    {
                        // It's a stem, only add it if it's selected or we've hit the second pass
                        if (stemsFirstTest == pass)
                        {
                            RoutedPathsout.Add(queryResult.RoutedPathsIn.Values[i]);
                        }
                    }
                    else
                    {
                        // It's a main, only add it if it's selected or we've hit the second pass
                        if (stemsFirstTest != pass)
                        {
                            RoutedPathsout.Add(queryResult.RoutedPathsIn.Values[i]);
                        }
                    }
                }
            }

            List<LayerData> layerMetadata;
            // The ordered paths, the strip count and the number of incoming paths go to
            // LayerDataHelper, which fills the returned list.
            LayerDataHelper.GetLayerDataFromPaths(RoutedPathsout, numStrips, numStems, out layerMetadata);
            return layerMetadata;
        }
    }
}
