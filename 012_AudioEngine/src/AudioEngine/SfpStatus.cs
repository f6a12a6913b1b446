/*
 * Settable holder for a presence flag and four float readings, which start as false and 0 because
 * the constructor sets nothing.
 */
namespace AudioEngine
{
	internal class SfpStatus
	{
		private bool sfpPresent;
		private float rxPwr;
		private float txPwr;
		private float temp;
		private float vcc;

		public SfpStatus()
		{
		}

		public bool SfpPresent { get { return sfpPresent; } set { sfpPresent = value; } }
		public float RxPwr { get { return rxPwr; } set { rxPwr = value; } }
		public float TxPwr { get { return txPwr; } set { txPwr = value; } }
		public float Temp { get { return temp; } set { temp = value; } }
		public float Vcc { get { return vcc; } set { vcc = value; } }
	}
}
