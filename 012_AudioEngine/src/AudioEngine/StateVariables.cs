/*
 * Holds a set of audio state values that BuildMethod resets to fixed starting values; the
 * constructor calls it. After a reset, lastLog is 44100, currentTimer is 1, and every other field
 * is zero. A new five-element pathAvailable array is allocated on each reset, so code still
 * holding the old array does not see it cleared.
 */
namespace AudioEngine
{
    class PartitionManager
    {
        public double lockCache;
        public double lastLog;
        public double userDataMap;
        public int parentPath;
        public float currentTimer;
        public float[] pathAvailable;
        public float userDataHeader;
        public double previousName;

        public PartitionManager()
        {
            BuildMethod();
        }

        public void BuildMethod()
        {
            lockCache = 0;
            lastLog = 44100;
            userDataMap = 0;
            parentPath = 0;

            currentTimer = 1;
            pathAvailable = new float[5];
            for (var i = 0; i < 5; ++i)
            {
                pathAvailable[i] = 0;
            }

            userDataHeader = 0;
            previousName = 0;
        }
    }
}
