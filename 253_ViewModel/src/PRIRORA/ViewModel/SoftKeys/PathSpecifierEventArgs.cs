using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ViewModel.SoftKeys
{
    /// <summary>
    /// Event arguments for <see cref="PathLabelsMonitor.PathLabelChanged"/> events
    /// </summary>
    public class PathSpecifierEventArgs : EventArgs
    {
        /// <summary>
        /// Both values are fixed at construction, so a batched event still names the path that
        /// changed when it was queued.
        /// </summary>
        private readonly AssignerRegularity regularity;

        private readonly int regular;
        public PathSpecifierEventArgs(AssignerRegularity regularity, int regular)
        {
            this.regularity = regularity;
            this.regular = regular;
        }

        /// <summary>
        /// Gets the <see cref="AssignerRegularity"/> of the path that was changed
        /// </summary>
        public AssignerRegularity Regularity
        {
            get { return regularity; }
        }

        /// <summary>
        /// Gets the regular of the path that was changed
        /// </summary>
        public int Regular
        {
            get { return regular; }
        }
    }
}
