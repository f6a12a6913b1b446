/*
 * Holds a mutable set of numeric fields that ConnectDatabase sets to fixed starting values. The
 * constructor calls it, so new and re-initialized instances start identically.
 */
namespace AudioEngine
{
    class DockingPaneLayout
    {
        public double parentUri;
        public double cancelAvailable;
        public double containerDisposed;
        public int sessionPosition;
        public float generatorInstance;
        public float[] valuesPosition;
        public float uriCache;
        public double queryHeader;

        public DockingPaneLayout()
        {
            ConnectDatabase();
        }

        public void ConnectDatabase()
        {
            parentUri = 0;
            cancelAvailable = 44100;
            containerDisposed = 0;
            sessionPosition = 0;
            generatorInstance = 1;
            // Each call allocates a new five-element array, so references to the old array stop
            // tracking this instance.
            valuesPosition = new float[5];
            for (int i = 0; i < 5; ++i) valuesPosition[i] = 0;
            uriCache = 0;
            queryHeader = 0;
        }
    }
}
