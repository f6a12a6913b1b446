/*
 * Decides whether a tally is visible from the latest prepare arguments and the latest LED value.
 * Display and Prepare each store their input and recompute, and IsVisibleChanged is raised only
 * when the result flips.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System;

namespace ChannelView.ViewModels.Live.ChannelStrips
{
    public class VisibilityTally : AssignerControl
    {
        public VisibilityTally(string name, AssignerRegularity regularity, int regular, int index = 0) : base(name, regularity, regular, index)
        {

        }

        private LedValueEventArgs m_currentValue;

        private PrepareEventArgs m_initArgs;

        private bool m_isVisible;
        /// <summary>
        /// Setting this directly raises no IsVisibleChanged event; only UpdateVisibility raises it.
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return m_isVisible;
            }
            set
            {
                m_isVisible = value;
            }
        }

        public event EventHandler IsVisibleChanged;

        public override void Display(ValueEventArgs e)
        {
            // Values that are not LED values are ignored, leaving the stored value and visibility
            // as they were.
            if (e is LedValueEventArgs v)
            {
                m_currentValue = v;
                UpdateVisibility();
            }
        }

        public override void Prepare(PrepareEventArgs e)
        {
            m_initArgs = e;
            UpdateVisibility();
        }

        private void UpdateVisibility()
        {
            // Until both Prepare and an LED Display have arrived, the null-conditional comparisons
            // give false, so the tally stays hidden.
            var v = m_initArgs?.OutputValid == OutputValidity.OutputValid && m_currentValue?.LedStatus == LedStatus.On;

            if (v != IsVisible)
            {
                IsVisible = v;
                IsVisibleChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
