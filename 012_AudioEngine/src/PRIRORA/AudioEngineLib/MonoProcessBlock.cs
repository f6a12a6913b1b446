using PRIRORA.Severity;

namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Abstract base class for hardware objects which only have one _input and one _output
    /// </summary>
    public abstract class MonoProcessBlock : ProcessBlock
    {
        /// <summary>
        /// Stores the _input currently routed in
        /// </summary>
        protected int m_inputRoute;

        /// <summary>
        /// Fixed at construction. Every route change sends this message code.
        /// </summary>
        private readonly int m_setRouteMessageCode;
        private readonly int m_outputStartSlot;

        /// <summary>
        /// MonoProcessBlock constructor
        /// </summary>
        /// <param name="connections">List of connections we will be send messages to</param>
        /// <param name="num">The block number of this hardware object</param>
        /// <param name="setRouteMessageCode">NXM_ACH_xxxx or NXM_CMPLR_xxxx - message to send to set route</param>
        /// <param name="outputStartSlot"> OutputStartSlot for the hardware object</param>
        protected MonoProcessBlock(ISendsToConnections connections, int num, int setRouteMessageCode, int outputStartSlot)
            : base(connections, num)
        {
            // The message code and start slot never change after construction.
            m_setRouteMessageCode = setRouteMessageCode;
            m_outputStartSlot = outputStartSlot;
        }
        /// <summary>
        /// Get the number of _outputs
        /// </summary>
        public override sealed int NumOutputs => 1;

        /// <summary>
        /// Get the number of _inputs
        /// </summary>
        public override sealed int NumInputs => 1;

        /// <summary>
        /// Route an _input
        /// </summary>
        /// <param name="input">The _input to route to</param>
        /// <param name="route">The destination of the route</param>
        public override void SetInputRoute(int input, int route)
        {
            // The stored route and the message sent are paired under the shared lock, so the last
            // stored route matches the last route sent.
            lock (m_lock)
            {
                // The input argument is ignored because the block has exactly one input.
                m_inputRoute = route;
                SendIntMessage(m_setRouteMessageCode, m_inputRoute);
            }
        }

        /// <summary>
        /// Get the _input routed to an _input
        /// </summary>
        /// <param name="input">The _input to get</param>
        /// <returns>The route of the _input</returns>
        public override int GetInputRoute(int input)
        {
            int route;
            // Reads under the same lock as SetInputRoute, so a route is never read partway through
            // an update.
            lock (m_lock)
            {
                route = m_inputRoute;
            }
            return route;
        }
        /// <summary>
        /// Gets the output slot of the _output
        /// </summary>
        /// <param name="output">The _output to get</param>
        /// <returns>The _output slot</returns>
        public override int GetOutputSlot(int output)
        {
            // The slot is the start slot plus the block number. For example, start slot 64 on
            // block 3 gives slot 67. The output argument is ignored because there is one output.
            return m_outputStartSlot + Num;
        }
    }
}
