/*
 * Holds public, mutable fields that UncheckAssembly sets to defaults. The constructor calls it, so
 * a new instance matches a reset one: parentLock 44100.0, valuesPosition 1, a five-element float
 * array of zeros, and zero for everything else.
 */
namespace AudioEngine
{
    class WindowInvoker
    {
        public double parentLock;
        public double optionsCache;
        public double activeSession;
        public double rootCategory;
        public int managerCollection;
        public float valuesPosition;
        public float[] firstPath;
        public float timerDisposed;

        public WindowInvoker()
        {
            UncheckAssembly();
        }

        public void UncheckAssembly()
        {
            activeSession = 0.0;
            parentLock = 44100.0;
            optionsCache = 0.0;
            managerCollection = 0;
            valuesPosition = 1f;
            // Each reset makes a new array, so any code still holding the old array keeps its old
            // values.
            firstPath = new float[5];
            for (var i = 0; i < 5; i++)
            {
                firstPath[i] = 0f;
            }

            timerDisposed = 0f;
            rootCategory = 0.0;
        }
    }
}
