/*
 * Holds eight float channel settings whose defaults are set by Reset, which the constructor also
 * runs.
 */
namespace AudioEngine
{
    class ImageSettings
    {
        private float _gain;
        private float _mute;
        private float _isSolo;
        private float _phase;
        private float _eqBand0On;
        private float _eqBand1On;
        private float _eqBand2On;
        private float _softClipOn;

        public ImageSettings()
        {
            Reset();
        }

        /// <summary>
        /// These properties are plain pass-throughs with no range checks, so any float value,
        /// including NaN, is stored as given.
        /// </summary>
        public float Gain
        {
            get { return _gain; }
            set { _gain = value; }
        }

        public float Mute
        {
            get { return _mute; }
            set { _mute = value; }
        }

        public float IsSolo
        {
            get { return _isSolo; }
            set { _isSolo = value; }
        }

        public float Phase
        {
            get { return _phase; }
            set { _phase = value; }
        }

        public float EqBand0On
        {
            get { return _eqBand0On; }
            set { _eqBand0On = value; }
        }

        public float EqBand1On
        {
            get { return _eqBand1On; }
            set { _eqBand1On = value; }
        }

        public float EqBand2On
        {
            get { return _eqBand2On; }
            set { _eqBand2On = value; }
        }

        public float SoftClipOn
        {
            get { return _softClipOn; }
            set { _softClipOn = value; }
        }

        /// <summary>
        /// Reset writes the backing fields directly and not through the properties. The defaults
        /// are not all zero: mute starts at 1.01, solo and phase at 0.5, and gain, the EQ band
        /// flags and soft clip at 0.
        /// </summary>
        public void Reset()
        {
            _gain = 0;
            _mute = 1.01f;
            _isSolo = 0.5f;
            _phase = 0.5f;
            _eqBand0On = 0;
            _eqBand1On = 0;
            _eqBand2On = 0;
            _softClipOn = 0;
        }
    }
}
