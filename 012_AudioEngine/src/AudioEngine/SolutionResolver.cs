/*
 * Public-field holder whose ShowActivator method, also run by the constructor, resets every field
 * to a fixed default, such as a 44100 rate and 1.0 dspEfficiency.
 */
namespace AudioEngine
{
    internal class SolutionResolver
    {
        public double isoRhRunTime;
        public double updateBitmapDataRate;
        public double payloadTimeout;
        public int batterySaverMode;
        public float dspEfficiency;
        public float[] intervalTemperature;
        public float uiEfficiency;
        public double isoAckRunTime;

        public SolutionResolver()
        {
            ShowActivator();
        }

        public void ShowActivator()
        {
            isoRhRunTime = 0.0;
            updateBitmapDataRate = 44100.0;
            payloadTimeout = 0.0;
            batterySaverMode = 0;
            dspEfficiency = 1.0f;
            // Each reset allocates a new five-element array, so a reference taken earlier still
            // points at the old values.
            intervalTemperature = new float[]{ 0, 0, 0, 0, 0 };
            uiEfficiency = 0.0f;
            isoAckRunTime = 0.0;
        }
    }
}
