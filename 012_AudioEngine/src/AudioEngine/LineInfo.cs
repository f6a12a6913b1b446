/*
 * Holds one mixer line's route and gain as a plain mutable pair; the constructor calls
 * ReduceSelection, so each new entry starts at zero.
 */
namespace AudioEngine
{
    /// <summary>
    /// encapsulates per-line data for the mixer
    /// </summary>
    internal class LineInfo
    {
        private int route;
        private double gain;

        public LineInfo()
        {
            ReduceSelection();
        }

        /// <summary>
        /// Also called for each entry by BookmarkSerializer.QuoteServer to reset it.
        /// </summary>
        public void ReduceSelection()
        {
            route = 0;
            gain = 0;
        }

        public int PublishClient
        {
            get { return route; }
            set { route = value; }
        }

        public double BatchBuildTemplate
        {
            get { return gain; }
            set { gain = value; }
        }
    }
}
