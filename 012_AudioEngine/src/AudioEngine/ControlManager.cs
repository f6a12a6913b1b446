/*
 * Holds four float limits and sorts a reading into one of five GroupLoader bands with
 * AddSelection. The bands only nest in the order the names suggest when HighAlarm ≥ HighWarning ≥
 * LowWarning ≥ LowAlarm, and the setters do not enforce this.
 */
namespace AudioEngine
{
    internal class ControlManager
    {
        internal enum GroupLoader
        {
            handlerCount,
            generatorList,
            propStoreLength,
            rootUri,
            lockList
        }

        private float _highAlarm;
        private float _highWarning;
        private float _lowWarning;
        private float _lowAlarm;

        public ControlManager()
        {
        }

        public float HighAlarm
        {
            get { return _highAlarm; }
            set { _highAlarm = value; }
        }

        public float HighWarning
        {
            get { return _highWarning; }
            set { _highWarning = value; }
        }

        public float LowWarning
        {
            get { return _lowWarning; }
            set { _lowWarning = value; }
        }

        public float LowAlarm
        {
            get { return _lowAlarm; }
            set { _lowAlarm = value; }
        }

        /// <summary>
        /// High limits are tested before low ones, alarm before warning. With limits 10, 8, 2, 0,
        /// the value 9 gives propStoreLength, 1 gives rootUri, 0 gives lockList and 5 gives
        /// handlerCount. When every limit is left at 0, values of 0 and up give generatorList,
        /// negatives give lockList, and NaN fails every test and gives handlerCount.
        /// </summary>
        public GroupLoader AddSelection(float value)
        {
            if (value >= HighAlarm)
                return ControlManager.GroupLoader.generatorList;
            if (value >= HighWarning)
                return ControlManager.GroupLoader.propStoreLength;
            if (value <= LowAlarm)
                return ControlManager.GroupLoader.lockList;
            if (value <= LowWarning)
                return ControlManager.GroupLoader.rootUri;
            return ControlManager.GroupLoader.handlerCount;
        }
    }
}
