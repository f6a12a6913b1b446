/*
 * Holds one integer bus number and seven double settings. The constructor calls Reset, so new and
 * reset instances share the same defaults.
 */
namespace AudioEngine
{
	class TextFileDesigner
	{
		private int _bus;
		private double _transferSize;
		private double _bitRate;
		private double _distortionGain;
		private double _distortionClip;
		private double _distortionMix;
		private double _eqGain;
		private double _eqLevel;

		public TextFileDesigner()
		{
			Reset();

		}

		/// <summary>
		/// Reset assigns through the properties. Bus becomes 0; transfer size, bit rate and the
		/// three distortion values become 1; EqGain becomes 0.01; and EqLevel becomes 0.0001.
		/// </summary>
		public void Reset()
		{
			Bus = 0;
			TransferSize = 1;
			BitRate = 1;
			DistortionGain = 1;
			DistortionClip = 1;
			DistortionMix = 1;
			EqGain = 0.01;
			EqLevel = 0.0001;
		}

		/// <summary>
		/// All the properties are plain pass-throughs with no validation, so callers can store
		/// zero, negative or NaN values.
		/// </summary>
		public int Bus { get { return _bus; } set { _bus = value; } }
		public double TransferSize { get { return _transferSize; } set { _transferSize = value; } }
		public double BitRate { get { return _bitRate; } set { _bitRate = value; } }
		public double DistortionGain { get { return _distortionGain; } set { _distortionGain = value; } }
		public double DistortionClip { get { return _distortionClip; } set { _distortionClip = value; } }
		public double DistortionMix { get { return _distortionMix; } set { _distortionMix = value; } }
		public double EqGain { get { return _eqGain; } set { _eqGain = value; } }
		public double EqLevel { get { return _eqLevel; } set { _eqLevel = value; } }
	}
}
