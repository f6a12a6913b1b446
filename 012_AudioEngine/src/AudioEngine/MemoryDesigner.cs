/*
 * Holds four float thresholds and classifies a value against them in IncreaseAction.
 */
namespace AudioEngine {
    internal class MemoryDesigner {
        private float highAlarm;
        private float highWarning;
        private float lowWarning;
        private float lowAlarm;

        public float HighAlarm {
            get => highAlarm;
            set => highAlarm = value;
        }

        public float HighWarning {
            get => highWarning;
            set => highWarning = value;
        }

        public float LowWarning {
            get => lowWarning;
            set => lowWarning = value;
        }

        public float LowAlarm {
            get => lowAlarm;
            set => lowAlarm = value;
        }

        /// <summary>
        /// Checks HighAlarm, HighWarning, LowAlarm, then LowWarning, with inclusive bounds. Example
        /// with 70, 60, 10, 0: 70 gives HighAlarm, 65 HighWarning, 5 LowWarning, -1 LowAlarm. With
        /// all thresholds at the default 0, any value from 0 up is HighAlarm. NaN fails every test
        /// and returns Normal.
        /// </summary>
        public StoreProvider IncreaseAction(float value)
        {
        	if(value >= HighAlarm)
        	{
        		return StoreProvider.HighAlarm;
        	}
        	else if(value >= HighWarning)
        	{
        		return StoreProvider.HighWarning;
        	}
        	else if(value <= LowAlarm)
        	{
        		return StoreProvider.LowAlarm;
        	}
        	else if(value <= LowWarning)
        	{
        		return StoreProvider.LowWarning;
        	}
        	return StoreProvider.Normal;
        }

        internal enum StoreProvider
        {
        	Normal,
        	HighAlarm,
        	HighWarning,
        	LowWarning,
        	LowAlarm
        }
    }

}
