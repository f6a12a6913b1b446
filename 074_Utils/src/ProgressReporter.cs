namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Forwards progress reports to a ProgressAggregator, where they contribute
    /// to the total progress.
    /// </summary>
    public class ProgressReporter
    {
        private readonly ProgressAggregator _aggregator;
        private readonly int _index;

        /// <summary>
        /// Creates a new reporter using the provided relative weight of how much this reporter contributes to the total progress, and makes it contribute to the aggregation.
        /// </summary>
        /// <param name="aggregator"></param>
        /// <param name="weight"></param>
        public ProgressReporter(ProgressAggregator aggregator, int weight = 1)
        {
            _aggregator = aggregator;
            // The index is fixed at creation. Adding a reporter also raises the total weight, so
            // the overall percentage can drop.
            _index = _aggregator.AddReporter(weight);
        }

        /// <summary>
        /// Receives a progress report and passes it on to the aggregator.
        /// </summary>
        /// <param name="source"></param>
        /// <param name="status"></param>
        public void ReceiveReport(object source, ProgressEventArgs status)
        {
            // The source argument is ignored; only the percentage is forwarded.
            _aggregator.ReportProgress(_index, status.PercentProgress);
        }
    }
}
