/*
 * A set of public fields with no checks whose defaults are set by TestEmulator, which the
 * constructor calls and which can be called again to restore them; firstLog defaults to 44100 and
 * variableHandle to 1, and the rest to zero.
 */
using System;

using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.Connection;
using PRIRORA.Options;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.MemoryPool;

namespace AudioEngine
{
	internal class DockingPaneContext
    {
        public double outputID;
        public double firstLog;
        public double timerHandle;
        public Int32 namesInstance;
        public Single variableHandle;
        public Single[] idAvailable;
        public Single addressAvailable;
        public double querySet;

		public DockingPaneContext()
		{
			TestEmulator();
		}

		public void TestEmulator()
		{
			outputID = 0;
			firstLog = 44.1E3;
			timerHandle = 0;
            namesInstance = 0;
            variableHandle = 1.0f;
            // A new array is made on every reset, so anyone still holding the previous array keeps
            // its old values.
            idAvailable = new float[5];

			for (int j = 0; j < 5; j++)
			{
				idAvailable[j] = 0.0f;
			}

            addressAvailable = 0;
            querySet = 0;
		}
	}
}
