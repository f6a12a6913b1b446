/*
 * Holds public mutable state that ClosePartition, also run by the constructor, resets.
 * currentKeywords becomes 44100.0, nodeLength 1, nextReason a fresh five-element zero array, and
 * every other field zero.
 */
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
	internal class SelectionInvoker
	{
		public SelectionInvoker()
		{
			ClosePartition();
		}
		
		public void ClosePartition()
		{
			queryHeader = 0.0;
			currentKeywords = 44100.0;
			firstUserData = 0.0;
			timerMap = 0;
			nodeLength = 1f;
			nextReason = new float[5];
			for (int i = 0; i < 5; i++)
			{
				nextReason[i] = 0.0f;
			}
			parentQuery = 0.0f;
			previousOutput = 0.0;
		}

		public double queryHeader;

		public double currentKeywords;

		public double firstUserData;

		public int timerMap;

		public float[] nextReason;

		public float nodeLength;

		public float parentQuery;

		public double previousOutput;
	}
}
