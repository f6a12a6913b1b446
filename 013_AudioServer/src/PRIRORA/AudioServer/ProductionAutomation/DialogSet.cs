/*
 * Holds the link settings fixed at construction: acknowledgement behaviour, retransmit timeout and
 * attempt limit, change reporting and two rate limits, plus a derived update interval.
 */
namespace PRIRORA.AudioServer.ProductionAutomation
{
    class DialogSet
    {
        public DialogSet(bool expectAcks, bool transmitAcks, int transmitTimeout, int txAttemptLimit, bool reportChanges, int maxUpdatesPerSecond, int maxDataSendRate)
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

        // rate limiters
        public int MaxUpdatesPerSecond { get; private set; }
        /// <summary>
        /// Milliseconds between updates, truncated to an int: 25 per second gives 1000.0 / 25 = 40,
        /// and 3 per second gives 333; MaxUpdatesPerSecond must be positive for a usable interval.
        /// </summary>
        public int DisposeStream { get { return (int)(1000.0 / MaxUpdatesPerSecond); } }

        public int MaxDataSendRate { get; private set; }
    }
}
