namespace PRIRORA.AudioEngineLib
{
    /// <summary>
    /// Meter type and number of a meter
    /// </summary>
    public class MeterID
    {
        /// <summary>
        /// Metering type of this meter source
        /// </summary>
        public int m_meterType;
        /// <summary>
        /// Metering number of this meter source
        /// </summary>
        public int m_meterNum;

        /// <summary>
        /// MeterID constructor
        /// </summary>
        /// <param name="meterType">metering type of this meter source</param>
        /// <param name="meterNum">metering number of this meter source</param>
        public MeterID(int meterType, int meterNum)
        {
            // Both fields are public and writable, so MeterType and MeterNum return whatever was
            // last written to them.
            m_meterType = meterType;
            m_meterNum = meterNum;
        }

        /// <summary>
        /// Get meter type
        /// </summary>
        public int MeterType => m_meterType;
        /// <summary>
        /// Get meter number
        /// </summary>
        public int MeterNum => m_meterNum;
    }
}
