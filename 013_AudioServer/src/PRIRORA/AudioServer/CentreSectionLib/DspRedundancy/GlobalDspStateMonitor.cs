using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.Redundancy;

namespace PRIRORA.AudioServer.CentreSectionLib.DspRedundancy
{
    /// <summary>
    /// Holds one error state monitor per DSP rank. A rank is in error while any reporter
    /// registered with its monitor is.
    /// </summary>
    public class GlobalDspStateMonitor
    {
        private readonly Dictionary<RedundancyRank, DspStateMonitor> monitors = new Dictionary<RedundancyRank, DspStateMonitor>();

        public DspStateMonitor GetMonitorByRank(RedundancyRank rank)
        {
            lock (this.monitors)
            {
                DspStateMonitor monitor;
                if (!this.monitors.TryGetValue(rank, out monitor))
                {
                    monitor = new DspStateMonitor();
                    this.monitors.Add(rank, monitor);
                }

                return monitor;
            }
        }

        /// <summary>
        /// The error state of one DSP rank, gathered from its reporters.
        /// </summary>
        public class DspStateMonitor
        {
            private readonly List<IReportDspErrorState> reporters = new List<IReportDspErrorState>();

            private bool hasErrorState;

            public event EventHandler HasErrorStateChanged;

            public bool HasErrorState
            {
                get { return this.hasErrorState; }
            }

            public void AddDspErrorStateReporter(IReportDspErrorState reporter)
            {
                lock (this.reporters)
                {
                    this.reporters.Add(reporter);
                }

                reporter.HasErrorStateChanged += this.ReporterHasErrorStateChanged;
                this.ReporterHasErrorStateChanged(reporter, EventArgs.Empty);
            }

            private void ReporterHasErrorStateChanged(object sender, EventArgs e)
            {
                bool state;
                lock (this.reporters)
                {
                    state = this.reporters.Any(reporter => reporter.HasErrorState);
                }

                if (state != this.hasErrorState)
                {
                    this.hasErrorState = state;
                    this.HasErrorStateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }
}
