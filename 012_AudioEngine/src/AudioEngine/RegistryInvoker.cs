/*
 * Four settable thresholds classify a float level into one XmlFileSerializer value;
 * DisconnectEditor compares the level against them in a fixed order, so the first match wins.
 */
namespace AudioEngine
{
    internal class RegistryInvoker
    {
        internal enum XmlFileSerializer
        {
            captionID = 0,
            firstAddress,
            rootLog,
            namesMap,
            lastTimer
        }

        private float highAlarm;
        private float highWarning;
        private float lowWarning;
        private float lowAlarm;

        public float HighAlarm
        {
            get { return highAlarm; }
            set { highAlarm = value; }
        }

        public float HighWarning
        {
            get { return highWarning; }
            set { highWarning = value; }
        }

        public float LowWarning
        {
            get { return lowWarning; }
            set { lowWarning = value; }
        }

        public float LowAlarm
        {
            get { return lowAlarm; }
            set { lowAlarm = value; }
        }

        /// <summary>
        /// Bounds are inclusive: with HighAlarm 90, HighWarning 80, LowWarning 20 and LowAlarm 10,
        /// a level of 90 gives firstAddress, 85 gives rootLog, 15 gives namesMap and 50 gives
        /// captionID.
        /// </summary>
        public XmlFileSerializer DisconnectEditor(float level)
        {
            if (level >= HighAlarm)
            {
                return XmlFileSerializer.firstAddress;
            }

            if (level >= HighWarning)
            {
                return XmlFileSerializer.rootLog;
            }

            // LowAlarm is tested before LowWarning, so a level of 5 gives lastTimer rather than
            // namesMap.
            if (level <= LowAlarm)
            {
                return XmlFileSerializer.lastTimer;
            }

            if (level <= LowWarning)
            {
                return XmlFileSerializer.namesMap;
            }

            return XmlFileSerializer.captionID;
        }
    }
}
