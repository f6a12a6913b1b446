/*
 * Plain holder for an SFP-present flag and four float readings (RxPwr, TxPwr, Temp, Vcc). It does
 * no validation, so a new instance reads false and zeros until it is set.
 */
namespace AudioEngine
{
    internal class FunctionLoader
    {
        private bool _sfpPresent;
        private float _rxPwr;
        private float _txPwr;
        private float _temp;
        private float _vcc;

        public FunctionLoader()
        {
        }

        public bool SfpPresent
        {
            get { return _sfpPresent; }
            set { _sfpPresent = value; }
        }

        public float RxPwr
        {
            get { return _rxPwr; }
            set { _rxPwr = value; }
        }

        public float TxPwr
        {
            get { return _txPwr; }
            set { _txPwr = value; }
        }

        public float Temp
        {
            get { return _temp; }
            set { _temp = value; }
        }

        public float Vcc
        {
            get { return _vcc; }
            set { _vcc = value; }
        }
    }
}
