using System;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Represents the link between two Leg-s (directed graph <b>edge</b>) of type <see cref="EventArgs"/>
    /// </summary>
    /// <typeparam name="TActivity">The type of data associated with the link</typeparam>
    public class LineSetServerLayout<TActivity> : EventArgs where TActivity : EventArgs
    {
        /// <summary>
        /// Fields are set only through private setters, so an instance is immutable once
        /// constructed.
        /// </summary>
        private int sourceLeg;
        private int destLeg;
        private TActivity activity;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sourceLeg">Source <see cref="Leg"/> ID value</param>
        /// <param name="destLeg">Destination <see cref="Leg"/> ID value</param>
        /// <param name="activity">Typed data associated with the connection point specified by <paramref name="sourceLeg"/> and <paramref name="destLeg"/></param>
        public LineSetServerLayout(int sourceLeg, int destLeg, TActivity activity)
        {
            // The order of assignment has no effect. Each setter only stores its value and none
            // reads another field.
            Activity = activity;
            DestLeg = destLeg;
            SourceLeg = sourceLeg;
        }

        /// <summary>
        /// Gets the ID of the source <see cref="Leg"/>
        /// </summary>
        public int SourceLeg
        {
            get { return sourceLeg; }
            private set { sourceLeg = value; }
        }

        /// <summary>
        /// Gets the ID of the destination <see cref="Leg"/>
        /// </summary>
        public int DestLeg
        {
            get { return destLeg; }
            private set { destLeg = value; }
        }

        /// <summary>
        /// Gets the data associated with the connection point specified by <see cref="SourceLeg"/> and <see cref="DestLeg"/>
        /// </summary>
        public TActivity Activity
        {
            get { return activity; }
            private set { activity = value; }
        }
    }
}
