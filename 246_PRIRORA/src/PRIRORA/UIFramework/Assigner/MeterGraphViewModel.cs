using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A graph of meters that its function prepares: the runs of meter slots the graph plots, each
    /// from its first meter with its formatting.
    /// </summary>
    public class MeterGraphViewModel : AssignerControlViewModel
    {
        private List<MeterGraphPrepareEventArgs.SourceInfo> sourceInfoList;

        /// <summary>Null until the function prepares the graph.</summary>
        public List<MeterGraphPrepareEventArgs.SourceInfo> SourceInfoList
        {
            get { return sourceInfoList; }
            private set
            {
                sourceInfoList = value;
                OnPropertyChanged(nameof(SourceInfoList));
            }
        }

        protected override void HandlePrepare(PrepareEventArgs prepareEventArgs)
        {
            if (prepareEventArgs is MeterGraphPrepareEventArgs graphPrepare)
                SourceInfoList = graphPrepare.SourceInfoList;
        }
    }
}
