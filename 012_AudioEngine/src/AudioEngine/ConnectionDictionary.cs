/*
 * Mutable set of public defaults. The constructor runs ListConnection, which sets
 * previousKeywords, generatorCache, lastUri, currentNode and variableToken to 0, urlInstance to
 * 44100, childSession to 1, and rootGenerator to five zeros.
 */
using PRIRORA.CmdInterpLib;
using PRIRORA.Severity;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    class ConnectionDictionary
    {
		public double previousKeywords;
		public double urlInstance;
		public double generatorCache;
		public int lastUri;
		public float childSession;
		public float[] rootGenerator;
		public float currentNode;
		public double variableToken;

        public ConnectionDictionary()
        {
            ListConnection();
        }

        public void ListConnection()
        {
            // Init displayed spreadsheet with some default values
            previousKeywords = 0;
            urlInstance = 44100;
            generatorCache = 0; // linear only - default
            lastUri = 0; // linear meters only
            childSession = 1; // usual graph

            // Each call puts in a new five-element array, so any reference kept to the old
            // rootGenerator still holds the old values.
            rootGenerator = new float[5];

            for (int i = 0; i < 5; i++)
            {
                rootGenerator[i] = 0f;
            }

            currentNode = 0; // not requested
            variableToken = 0;
        }
    }
}
