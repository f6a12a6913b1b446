/*
 * Holds an input route and a gain; Reset, also run by the constructor, sets them to
 * FixedRoutes.SILENCE and 0.
 */
namespace AudioEngine
{
	class PageList
	{
		private int _input;
		private double _gain;

		public PageList()
		{
			Reset();
		}

		public void Reset()
		{
			Input = PRIRORA.AudioEngineLib.FixedRoutes.SILENCE;
			Gain = 0;
		}

		public int Input { get { return _input; } set { _input = value; } }
		public double Gain { get { return _gain; } set { _gain = value; } }
	}
}
