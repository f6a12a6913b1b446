/*
 * Keeps one flip-to-fader state per bay and drives them all from the query manager's events. The
 * constructor creates a state for every per-bay regular and passes FlipAll, so a Flip All press in
 * any bay reaches every bay. It also assigns a per-bay event control to that bay's query state, so
 * each bay learns whether it is showing query results. A new query records every bay's flip and
 * unflips all bays but the queried one; unquery restores the recorded flips.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GraphicsAssignerLib.Query;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;



namespace PRIRORA.FrontPanel.Shared.FlipToFader
{
    public class FlipManager
    {
        /// <summary>
        /// Keyed by bay regular and filled in the constructor with one entry per bay.
        /// </summary>
        public Dictionary<int, FlipToFaderState> m_bayFlipStates = new Dictionary<int, FlipToFaderState>();

        #region Construction and Destruction

        public FlipManager()
        {
            var unused = Singleton<QueryManager>.Instance;

            Singleton<QueryManager>.Instance.OnQueryEvent += OnQuery;
            Singleton<QueryManager>.Instance.OnUnQueryEvent += OnUnQuery;

            foreach (var regular in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerBay))
            {
                // Copied so the lambda below captures this bay's own regular.
                int bayRegular = regular;
                m_bayFlipStates[bayRegular] = new FlipToFaderState(bayRegular, FlipAll);

                var onBayQueryStateChangedEvent = new EventAssignerControl(
                    "FlipManager.Bay.QueryState" , AssignerRegularity.PerBay, regular, 0);
                onBayQueryStateChangedEvent.DisplayChanged += (o, e) =>
                {
                    OnBayQueryStateChanged(o, e, bayRegular);
                };
                Assigner.TheAssigner.AssignById(
                    onBayQueryStateChangedEvent,
                    new NetworkFunctionId("QueryManager.QueryState.Bay", AssignerRegularity.PerBay, regular, 0,
                        AssignerFunctionLocation.Here));
            }
        }
        #endregion

        #region Private Methods
        void OnQuery(OnQueryInfo queryInfo)
        {
            foreach (var bayState in m_bayFlipStates)
            {
                bayState.Value.SetIsQueryShowModeFaders(queryInfo.ShowMode == ShowMode.Faders);
                // Query updates only refresh the show mode; storing here again would overwrite the
                // flips saved when the query began.
                if (!queryInfo.IsQueryUpdate)
                {
                    bayState.Value.StoreFlipState();
                    // Example: with bay 2 queried, bays 0, 1 and 3 are unflipped while bay 2 keeps
                    // its flip.
                    if (queryInfo.QueriedBayRegular != bayState.Key)
                    {
                        bayState.Value.SetFlip(false);
                    }
                }
            }
        }

        void OnUnQuery()
        {
            foreach (var bayState in m_bayFlipStates)
            {
                bayState.Value.SetIsQueryShowModeFaders(false);
                bayState.Value.RestoreFlipState();
            }
        }

        private void OnBayQueryStateChanged(object sender, ValueEventArgs e, int bayRegular)
        {
            var ledValueEventArgs = e as LedValueEventArgs;
            if (ledValueEventArgs == null)
            {
                UtilsLib.PriroraAssert.Assert(false, string.Format("Received invalid ValueEventArgs for bay showing query results state. {0}", e));
                return;
            }

            // Any LED status other than Off, such as on or flashing, counts as showing results.
            var bayShowingQueryResults = !(LedStatus.Off == ledValueEventArgs.LedStatus);
            m_bayFlipStates[bayRegular].SetBayShowingQueryResults(bayShowingQueryResults);
        }

        private void FlipAll(bool flipState)
        {
            foreach (var state in m_bayFlipStates)
            {
                state.Value.SetFlip(flipState);
            }
        }
        #endregion
    }
}
