/*
 * Registers one weighted step with a ProgressAggregator on construction and forwards progress
 * events it receives to that step's slot.
 */
namespace PRIRORA.UtilsLib
{
    public class ProgressStep
    {
        private readonly ProgressAggregator aggregator;
        private readonly int stepIndex;

        public ProgressStep( ProgressAggregator manager, int weight = 1 )
        {
            this.aggregator     = manager;
            this.stepIndex            = this.aggregator.AddStep( weighting: weight );
        }

        /// <summary>
        /// Matches the ProgressChanged handler signature, so it can be subscribed directly to a
        /// nested aggregator.
        /// </summary>
        public void OnProgressChanged( object source, ProgressEventArgs args )
        {
            aggregator.SetStepProgress( stepNum: stepIndex, percent: args.PercentProgress );
        }
    }
}
