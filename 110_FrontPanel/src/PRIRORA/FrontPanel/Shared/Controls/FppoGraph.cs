using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace PRIRORA.FrontPanel.Shared.Controls
{
    /// <summary>
    /// Base of the graphs plotted over the analyser's frequency slots (fppo slots): from the slot
    /// frequencies it places each slot on a log axis from 20 Hz (0) to 20 kHz (1), and keeps the
    /// slots inside that axis (visible) and those plotted (one more past each visible edge, so a
    /// line runs off the graph instead of stopping short).
    /// </summary>
    public class FppoGraph : UserControl
    {
        private const int NumSlots = 320;
        private const double XAxisMinFreq = 20.0;
        private const double XAxisMaxFreq = 20000.0;

        private readonly List<double> xVals = Enumerable.Repeat(0.0, NumSlots).ToList();

        /// <summary>
        /// The slot frequencies, by default those of the data context (the analyser view model's
        /// <c>SlotFreqs</c>); a list of other than 320 slots is ignored.
        /// </summary>
        public static readonly DependencyProperty SlotFreqsProperty = DependencyProperty.Register(
            "SlotFreqs", typeof(List<double>), typeof(FppoGraph), new PropertyMetadata(null, (o, args) => ((FppoGraph)o).UpdateXValues()));

        public FppoGraph()
        {
            SetBinding(SlotFreqsProperty, new Binding("SlotFreqs"));
        }

        public List<double> SlotFreqs
        {
            get { return (List<double>)GetValue(SlotFreqsProperty); }
            set { SetValue(SlotFreqsProperty, value); }
        }

        /// <summary>The number of slots (fppo values) a spectrum holds.</summary>
        protected int NumFppoVals
        {
            get { return NumSlots; }
        }

        protected int FirstVisibleSlot { get; private set; }

        protected int LastVisibleSlot { get; private set; }

        protected int FirstPlotSlot { get; private set; }

        protected int LastPlotSlot { get; private set; }

        /// <summary>The slot's place across a graph of the given width (0 at 20 Hz, the width at 20 kHz).</summary>
        protected double GetXPlotValue(int slot, double graphWidth)
        {
            return xVals[slot] * graphWidth;
        }

        /// <summary>Called once the slots' places and ranges have changed.</summary>
        protected virtual void OnPlotSlotsChanged()
        {
        }

        private void UpdateXValues()
        {
            List<double> slotFreqs = SlotFreqs;
            if (slotFreqs == null || slotFreqs.Count != NumSlots)
            {
                return;
            }

            double logMin = Math.Log10(XAxisMinFreq);
            double logMax = Math.Log10(XAxisMaxFreq);
            for (int i = 0; i < NumSlots; i++)
            {
                // A zero frequency maps to log 0, left of the 20 Hz edge.
                double logLocal = slotFreqs[i].Equals(0.0) ? 0.0 : Math.Log10(slotFreqs[i]);
                xVals[i] = (logLocal - logMin) / (logMax - logMin);
            }

            FirstVisibleSlot = xVals.FindIndex(xVal => xVal >= 0.0);
            LastVisibleSlot = xVals.FindLastIndex(xVal => xVal <= 1.0);
            FirstPlotSlot = Math.Max(0, FirstVisibleSlot - 1);
            LastPlotSlot = Math.Min(NumSlots - 1, LastVisibleSlot + 1);
            OnPlotSlotsChanged();
        }
    }
}
