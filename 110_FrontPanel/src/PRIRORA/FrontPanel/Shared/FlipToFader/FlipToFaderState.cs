/*
 * Tracks one bay's flip-to-fader state and shows it on the LEDs of the bay's Flip and Flip All
 * switches. Flip toggles only this bay, while Flip All hands the inverse of this bay's state to an
 * action supplied by the owner, so every bay can be set together. Each setter stores its flag and
 * recomputes the LED from the flip flag, the query show mode and whether the bay shows query
 * results. StoreFlipState and RestoreFlipState save and bring back the flip around a query.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;



namespace PRIRORA.FrontPanel.Shared.FlipToFader
{
    public class FlipToFaderState
    {
        #region Fields

        private readonly EventTriggerSwitchAssignerFunction m_flipToFaderFunction;
        private readonly EventTriggerSwitchAssignerFunction m_flipAllFadersFunction;
        private readonly Action<bool> m_flipAllAction;

        /// <summary>
        /// Set while a query is shown in fader mode; used only for the LED.
        /// </summary>
        private bool m_isQueryShowModeFaders;
        private bool m_flipState;
        private bool m_bayShowingQueryResults;
        /// <summary>
        /// Flip saved by StoreFlipState; false until the first store.
        /// </summary>
        private bool m_storedFlipState;

        private static readonly LedValueEventArgs FlippedLed = LedValueEventArgs.Create(LedStatus.Flash, LedColourType.Yellow, LedColourType.NotSet);
        private static readonly LedValueEventArgs QueryFadersLed = LedValueEventArgs.Create(LedStatus.FastFlash, LedColourType.Blue, LedColourType.NotSet);
        private static readonly LedValueEventArgs OffLed = LedValueEventArgs.Off;

        private static readonly string[] FlipNames = { "Flip" };
        private static readonly string[] FlipAllNames = { "FlAl", "Flip All" };
        #endregion

        #region Construction and Destruction

        public FlipToFaderState(int bayRegular, Action<bool> flipAllAction)
        {
            m_flipAllAction = flipAllAction;

            m_flipToFaderFunction = new EventTriggerSwitchAssignerFunction("FlipToFaderState.FlipToFaderFunc", AssignerRegularity.PerBay, bayRegular, 0, FlipNames, OnFlipToFader );
            m_flipAllFadersFunction = new EventTriggerSwitchAssignerFunction("FlipToFaderState.FlipAllFadersFunc", AssignerRegularity.PerBay, bayRegular, 0, FlipAllNames, OnFlipAllFaders );
        }
        #endregion

        #region Private Methods
        private void OnFlipToFader()
        {
            SetFlip(!m_flipState);
        }

        private void OnFlipAllFaders()
        {
            // The target comes from this bay: if it is unflipped, Flip All flips every bay, and if
            // it is flipped, it unflips them all.
            m_flipAllAction(!m_flipState);
        }

        #endregion

        #region Public API

        /// <summary>
        /// The bay's Flip and Flip All functions; the tile groups name them by these members.
        /// </summary>
        public EventTriggerSwitchAssignerFunction FlipToFaderFunc => m_flipToFaderFunction;
        public EventTriggerSwitchAssignerFunction FlipAllFadersFunc => m_flipAllFadersFunction;

        public void SetFlip(bool flipState)
        {
            m_flipState = flipState;
            UpdateLeds();
        }

        public void SetIsQueryShowModeFaders(bool isQueryShowModeFaders)
        {
            m_isQueryShowModeFaders = isQueryShowModeFaders;
            UpdateLeds();
        }

        public void SetBayShowingQueryResults(bool showingQuery)
        {
            m_bayShowingQueryResults = showingQuery;
            UpdateLeds();
        }
        
        private void UpdateLeds()
        {
            LedValueEventArgs ledValueEventArgs;
            // Flip has priority; the query pattern shows only on an unflipped bay that shows
            // results while the query is in fader mode.
            if (m_flipState)
            {
                ledValueEventArgs = FlippedLed;
            }
            else if (m_bayShowingQueryResults && m_isQueryShowModeFaders)
            {
                ledValueEventArgs = QueryFadersLed;
            }
            else
            {
                ledValueEventArgs = OffLed;
            }
            
            // Both switches always show the same LED.
            m_flipToFaderFunction.SendToDisplays(ledValueEventArgs);
            m_flipAllFadersFunction.SendToDisplays(ledValueEventArgs);
        }

        public void StoreFlipState()
        {
            m_storedFlipState = m_flipState;
        }

        public void RestoreFlipState()
        {
            // Goes through SetFlip so the LEDs follow the restored state.
            SetFlip(m_storedFlipState);
        }

        #endregion
    }
}
