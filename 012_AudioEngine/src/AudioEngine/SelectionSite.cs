/*
 * Holds eight float pan-law settings, each exposed as a plain get/set property over a private
 * field with no range checks, so any float, including NaN or a MinGain above MaxGain, is stored as
 * given. The constructor fills every field through SetDefaultValues, which callers can also invoke
 * later to return an existing instance to the same starting state.
 */
namespace AudioEngine
{
    /// <summary>
    /// Class to hold pan laws (for mono / stereo pan).
    /// </summary>
    internal class SelectionSite
    {

        private float _centreLaw;                   // gain law
        private float _minGain;                     // minimum gain
        private float _maxGain;                     // maximum gain
        private float _centreFactor;
        private float _panDepth;
        private float _panDepNeg;
        private float _mono2StereoLawL2R;
        private float _panLaw0RawStereo;
        /// <summary>
        /// Constructor, sets the default values.
        /// </summary>
        public SelectionSite()
        {
            // Defaults come from SetDefaultValues rather than field initialisers, so a new
            // instance and a reset instance always match; edit a default there and both paths
            // change together.
            SetDefaultValues();
        }
        //
        // accessors
        //
        public float CentreLaw
        {
            get { return _centreLaw; }
            set { _centreLaw = value; }
        }

        public float MinGain
        {
            get { return _minGain; }
            set { _minGain = value; }
        }

        public float MaxGain
        {
            get { return _maxGain; }
            set { _maxGain = value; }
        }

        public float CentreFactor
        {
            get { return _centreFactor; }
            set { _centreFactor = value; }
        }

        public float PanDepth
        {
            get { return _panDepth; }
            set { _panDepth = value; }
        }

        public float PanDepNeg
        {
            get { return _panDepNeg; }
            set { _panDepNeg = value; }
        }

        public float Mono2StereoLawL2R
        {
            get { return _mono2StereoLawL2R; }
            set { _mono2StereoLawL2R = value; }
        }

        public float PanLaw0RawStereo
        {
            get { return _panLaw0RawStereo; }
            set { _panLaw0RawStereo = value; }
        }

        /// <summary>
        /// Method to set up all the properties to their default values.
        /// </summary>
        public void SetDefaultValues()
        {
            // Defaults: centre law and centre factor 0.5, minimum gain 0.0, maximum gain 1.01, and
            // the remaining four values 0.0.
            _centreLaw = 0.5f;
            _minGain = 0.0f;
            _maxGain = 1.01f;
            _centreFactor = 0.5f;
            _panDepth = 0.0f;
            _panDepNeg = 0.0f;
            _mono2StereoLawL2R = 0.0f;
            _panLaw0RawStereo = 0.0f;
        }
    }
}
