using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// a Network class
    /// </summary>
    public class NetworkList
    {
        /// <summary>
        /// Both values are set once in the constructor; the private setters mean nothing outside
        /// the class can change them.
        /// </summary>
        AssignerRegularity regularityOut; PluginTable function;
        /// <summary>
        /// Network ID of the device
        /// </summary>
        public AssignerRegularity RegularityOut { get { return regularityOut; } private set { regularityOut = value; } }
        /// <summary>
        /// The information concerned with parsing the control / feedback string implemented for the network device. Data for this local instance of that device.
        /// </summary>
        public PluginTable Function { get { return function; } private set { function = value; } }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="regularityOut">Network ID of the device</param>
        /// <param name="function">The information concerned with parsing the control / feedback string implemented for the network device. Data for this local instance of that device.</param>
        public NetworkList(AssignerRegularity regularityOut, PluginTable function)
        {
            // Arguments are stored as given, with no null check on either value.
            this.RegularityOut = regularityOut;
            this.Function = function;
        }
    }
}
