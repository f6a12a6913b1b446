/*
 * Holds data for the SFP module. One class keeps four temperature thresholds and sorts a reading
 * into one of five CommandTable states. The other class stores presence, receive and transmit
 * power, temperature and supply voltage as plain settable values.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;


namespace AudioEngine
{
    /// <summary>
    /// The thresholds start at 0 and are only set through the properties; the class does not check
    /// that they are in order.
    /// </summary>
    internal class RegistrySet
    {
        public RegistrySet()
        {
        }

        public float HighAlarm
        {
            get { return highAlarmTemp; }
            set { highAlarmTemp = value; }
        }

        public float HighWarning
        {
            get { return highWarningTemp; }
            set { highWarningTemp = value; }
        }

        public float LowWarning
        {
            get { return lowWarningTemp; }
            set { lowWarningTemp = value; }
        }

        public float LowAlarm
        {
            get { return lowAlarmTemp; }
            set { lowAlarmTemp = value; }
        }

        /// <summary>
        /// Checks the thresholds in a fixed order, and a value meeting several tests gets the first
        /// match. With HighAlarm 80, HighWarning 70, LowWarning 5 and LowAlarm 0: 75 gives
        /// userDataMap, 3 gives parentPath, -1 gives currentTimer and 25 gives lockCache. NaN fails
        /// every comparison and also gives lockCache.
        /// </summary>
        public CommandTable CopyBuilder(float value)
        {
            if (value >= HighAlarm)
            {
                return CommandTable.lastLog;
            }

            if (value >= HighWarning)
            {
                return CommandTable.userDataMap;
            }

            if (value <= LowAlarm)
            {
                return CommandTable.currentTimer;
            }

            if (value <= LowWarning)
            {
                return CommandTable.parentPath;
            }

            return CommandTable.lockCache;
        }

        internal enum CommandTable
        {
            /// <summary>
            /// Returned when no threshold is crossed; it is also the enum's default value 0.
            /// </summary>
            lockCache,
            lastLog,
            userDataMap,
            parentPath,
            currentTimer
        }

        private float highWarningTemp;
        private float highAlarmTemp;
        private float lowWarningTemp;
        private float lowAlarmTemp;
    }

    /// <summary>
    /// Every property reads and writes its private field directly, without validation.
    /// </summary>
    internal class FileInfo
    {
        public FileInfo()
        {
        }

        public bool SfpPresent
        {
            get { return device40PinPresent; }
            set { device40PinPresent = value; }
        }

        public float RxPwr
        {
            get { return rx1Pwr; }
            set { rx1Pwr = value; }
        }

        public float TxPwr
        {
            get { return tx1Pwr; }
            set { tx1Pwr = value; }
        }

        public float Temp
        {
            get { return temp; }
            set { temp = value; }
        }

        public float Vcc
        {
            get { return vcc; }
            set { vcc = value; }
        }

        private bool device40PinPresent;
        private float rx1Pwr;
        private float tx1Pwr;
        private float temp;
        private float vcc;
    }
}
