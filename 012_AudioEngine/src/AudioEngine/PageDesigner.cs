/*
 * Holds public values that ShowSymbol sets back to their starting defaults; the constructor calls
 * it, so new and reset instances start alike.
 */
namespace AudioEngine
{
    internal class PageDesigner
    {
        public double captionID;
        public double firstAddress;
        public double rootLog;
        public int namesMap;
        public float lastTimer;
        public float[] timerLength;
        public float parentUri;
        public double rootVersion;
        public PageDesigner()
        {
            ShowSymbol();
        }
        public void ShowSymbol()
        {
            captionID = 0d;
            firstAddress = 44100d;
            rootLog = 0d;
            namesMap = 0;
            lastTimer = 1f;
            // Each reset allocates a new array, so any caller holding the old array does not see
            // the reset values.
            timerLength = new float[5];
            for (int i = 0;i < 5;i++)
            {
                timerLength[i] = 0f;
            }
            parentUri = 0f;
            rootVersion = 0d;
        }
    }
}
