using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.DspIO
{
    /// <summary>
    /// Defines an implementation of an Output Identifier for all DSP devices' outputs.
    /// </summary>
    public abstract class CoreOutput : CoreIO
    {
        /// <summary>
        /// Constructs an CoreOutput
        /// </summary>
        protected CoreOutput(int uId) : base(uId)
        {
        }

        /// <summary>
        /// Gets or Sets the Route on this output that is routed to an Input
        /// </summary>
        public abstract int InputRoute { get; protected internal set; }

        /// <summary>
        /// Sets this object's input route to its default value
        /// </summary>
        /// <returns>true if this method changed the internal state of this object; otherwise false</returns>
        public abstract bool ResetInputRoute();

        /// <summary>
        /// InputRoute is shown only while connected; a disconnected output prints only its UID.
        /// </summary>
        public override string ToString()
        {
            var baseString = $"CoreOutput [UID: {UId}] ";

            if (!IsConnected)
                return baseString + "[DISCONNECTED]";

            return baseString + $"[conn idx: {ConnectedSlotIndex}] [in route: {InputRoute}]";
        }
    }
}
