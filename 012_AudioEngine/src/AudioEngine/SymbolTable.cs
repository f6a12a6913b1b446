/*
 * Keeps public fields that Reset, also called from the constructor, sets to fixed defaults: sample
 * rate 44100, attenuators 1, and everything else zero.
 */
namespace AudioEngine
{
    class SymbolTable
    {
        public double rms;
        public double sampleRate;
        public double peak;
        public int rsseState;
        public float attenuators;
        public float[] atten;
        public float attenLinear;
        public double invert;

        public SymbolTable()
        {
            Reset();

        }

        public void Reset()
        {
            rms = 0;
            sampleRate = 44100;
            peak = 0;
            rsseState = 0;
            attenuators = 1;
            // Each Reset allocates a new five-element array, so code holding the old array keeps
            // its old values.
            atten = new float[5];
            for (int i = 0; i < 5; ++i)
            {
                atten[i] = 0;
            }
            attenLinear = 0;
            invert = 0;
        }
    }
}
