/*
 * Holds one delay tap's parameters as public fields. Reset restores the defaults and allocates a
 * new array of MultiTapDelayProcess.NumBpCoeffsPerTap zeros, and the constructor calls it, so each
 * instance starts reset.
 */
using PRIRORA.AudioEngineLib;

namespace AudioEngine
{
	internal class UserData
	{
		public double gain;
		public double delayTime;
		public double feedback;
		public int filterType;
		public float coeffLPHP;
		public float[] coeffsBP;
		public float lfoDelta;
		public double lfoDepth;

		public UserData()
		{
			this.Reset();
		}

		public void Reset()
		{
			this.gain = 0.0;
			this.delayTime = 44100.0;
			this.feedback = 0.0;
			this.filterType = 0;
			this.coeffLPHP = 1.0f;
            this.coeffsBP = new float[MultiTapDelayProcess.NumBpCoeffsPerTap];
            for (int i = 0; i < MultiTapDelayProcess.NumBpCoeffsPerTap; ++i)
			    this.coeffsBP[i] = 0;
			this.lfoDelta = 0;
			this.lfoDepth = 0.0;
		}
	}
}
