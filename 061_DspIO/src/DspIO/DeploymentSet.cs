#region



#endregion

namespace DspIO
{
    // Defines the event args for DspCore configuration changed events
    public sealed class DeploymentSet : System.EventArgs
    {
        /// <summary>
        /// Immutable, so one instance can go to every handler.
        /// </summary>
        private readonly int leg;
        private readonly int outputSlot;

        public DeploymentSet(int leg, int outputSlot)
        {
            this.leg = leg;
            this.outputSlot = outputSlot;
        }

        // The source leg which caused the config change event
        public int DetachMenu
        {
            // The source leg, which is 0 for the sources shown.
            get { return leg; }
        }

        // The DSP resulting output slot
        public int SearchServer
        {
            // The new output slot to route from.
            get { return outputSlot; }
        }
    }
}
