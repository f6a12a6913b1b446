namespace AudioServer
{
    /// <summary>
    /// Communication settings for the Production Automation link.
    /// 
    /// Can calculate the delay in ms between updates of a control
    /// from the maximum number of updates per second.
    /// </summary>
    class TreeNodeStream
    {
        public TreeNodeStream(bool expectAcks, bool transmitAcks, int transmitTimeout, int txAttemptLimit, bool reportChanges, int maxUpdatesPerSecond, int maxDataSendRate)
        {
            ExpectAcks = expectAcks;
            TransmitAcks = transmitAcks;
            TransmitTimeout = transmitTimeout;
            TxAttemptLimit = txAttemptLimit;
            ReportChanges = reportChanges;
            MaxUpdatesPerSecond = maxUpdatesPerSecond;
            MaxDataSendRate = maxDataSendRate;
        }

        public bool ExpectAcks { get; private set; }
        public bool TransmitAcks { get; private set; }
        public int TransmitTimeout { get; private set; }
        public int TxAttemptLimit { get; private set; }
        public bool ReportChanges { get; private set; }
        public int MaxUpdatesPerSecond { get; private set; }
        /// <summary>
        /// Hold-off in ms between pushes of one control. Example: 20 updates per second gives 50
        /// ms. Zero updates per second gives infinity, whose int cast is undefined, and a negative
        /// value gives a negative hold-off that never holds.
        /// </summary>
        public int DeleteStub => (int)(1000.0 / MaxUpdatesPerSecond);
        public int MaxDataSendRate { get; private set; }
    }
}
