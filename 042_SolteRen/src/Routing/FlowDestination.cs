namespace SolteRen.Routing
{

    /// <summary>
    /// Flow destination can be determined from a txFlow name. See <seealso cref="TxFlow"/>
    /// </summary>
    public class FlowDestination
    {

        /// <summary>
        /// Both names are stored as given, with no null check.
        /// </summary>
        public FlowDestination(string deviceName, string flowName)
            : base()
        {
            m_deviceName = deviceName;
            m_flowName = flowName;
        }

        public string DeviceName
        {
            get
            {
                return m_deviceName;
            }
        }

        public string FlowName
        {
            get
            {
                return m_flowName;
            }
        }

        private string m_deviceName;
        private string m_flowName;

    }
}
