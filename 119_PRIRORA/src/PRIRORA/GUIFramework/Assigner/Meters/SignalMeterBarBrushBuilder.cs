#region Using Directives

using System;
using System.Windows.Controls;
using PRIRORA.DisplayUtils;
using PRIRORA.MeterSlotsLib;
using PRIRORA.RalneRen.Platform.SettingsViewer;

#endregion

namespace PRIRORA.GUIFramework.Assigner.Meters
{
    /// <summary>
    /// The builder for the brushes of the meter bar.
    /// </summary>
    public class SignalMeterBarBrushBuilder : MeterBarBrushBuilder
    {
        /// <summary>
        /// Event for when brushes have changed
        /// </summary>
        public event EventHandler BarBrushChanged;

        /// <summary>
        /// MeterBarBrushBuilder constructor.
        /// </summary>
        /// <param name="type">Display type of the meter.</param>
        public SignalMeterBarBrushBuilder(MeterDisplayType type) : base(type, Orientation.Vertical)
        {
        }
        /// <summary>
        /// Updates the brushes for the meter.
        /// </summary>
        protected override void UpdateBrush()
        {
            // The warning and caution points are read again for each rebuild, so settings changes
            // take effect on the next call.
            var breakPointsInfo = MeterBreakPointDisplayValues.GetSectionBreakPoints(m_meterDisplayType);
            CreateBrushFromBreakPoints(breakPointsInfo.WarningPoint, breakPointsInfo.CautionPoint,
                 breakPointsInfo.WarningPointDisabled, breakPointsInfo.CautionPointDisabled, false);
        }

        /// <summary>
        /// Calls the method for responding to inner brushes change.
        /// </summary>
        protected override void CallBrushChanged()
        {
            if (BarBrushChanged != null)
                BarBrushChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Subscribes to settings viewer break point changed event.
        /// </summary>
        public void SubscribeToBreakPointUpdates()
        {
            // If the settings viewer does not exist yet, nothing is subscribed, and later
            // break-point changes are not seen until this method is called again.
            if (SystemSettingsViewer.TheSettingsViewer != null)
            {
                SystemSettingsViewer.TheSettingsViewer.MeterBreakPointsChanged += OnMeterBreakPointsChanged;
            }
        }

        /// <summary>
        /// Unsubscribes to settings viewer break point changed event.
        /// </summary>
        public void UnsubscribeToBreakPointUpdates()
        {
            if (SystemSettingsViewer.TheSettingsViewer != null)
            {
                // Must be paired with the subscribe call. The static settings viewer's event keeps
                // this builder alive while it is attached.
                SystemSettingsViewer.TheSettingsViewer.MeterBreakPointsChanged -= OnMeterBreakPointsChanged;
            }
        }

        /// <summary>
        /// Event handler for settings viewer break point changed event.
        /// </summary>
        private void OnMeterBreakPointsChanged(object sender, EventArgs e)
        {
            // This raises BarBrushChanged directly instead of through CallBrushChanged. Whether
            // the base class also raises it after UpdateBrush decides if listeners are notified
            // once or twice.
            UpdateBrush();

            if (BarBrushChanged != null)
                     BarBrushChanged(this, EventArgs.Empty);
        }
    }
}
