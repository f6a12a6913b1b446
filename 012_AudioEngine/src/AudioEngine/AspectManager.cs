namespace AudioEngine
{

    /// <summary>
    /// Holds running state with public fields; QuoteReference brings every field back to its
    /// starting value.
    /// </summary>
    internal class AspectManager
    {
        public double nextPropStore;  //  Outputs
        public double syncObjectCache;  //  Outputs
        public double activeManager;  //  Outputs
        public int wrapperDisposed;  //  Inputs
        public float firstName;  //  Scene Mixes
        public float[] filterInitialized; //  last n samples processed
        public float timerInstance;  //  Level detector state
        public double firstKeywords;  //  x/y data resolution

        public AspectManager()
        {
            QuoteReference();
        }

        public void QuoteReference()
        {
            nextPropStore = 0;  //	leftLine output
            // This starts at 44100 while every other field starts at zero.
            syncObjectCache = 44100;  //  Spectrum Analyzer number of bands
            activeManager = 0;  //  rightLine output
            wrapperDisposed = 0;  //  Source selector
            firstName = 1.0F;  //  Source selector
            // Allocates a new five-entry history on each reset, so a reference held by a caller no
            // longer sees the state after a reset.
            filterInitialized = new float[5]; //  last n samples processed
            for (int managerInstance = 0; managerInstance < 5; managerInstance++)
                filterInitialized[managerInstance] = 0;  //  last n samples processed

            timerInstance = 0;//  Level detector state
            firstKeywords = 0; //  x motion log frequency;
        }
    }


}
