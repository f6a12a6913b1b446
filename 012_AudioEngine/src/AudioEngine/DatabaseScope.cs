/*
 * Plain holder of five values, SfpPresent, RxPwr, TxPwr, Temp and Vcc. Each is a get/set property
 * over a private field with no checks or conversion, and each reads as false or 0 until it is set.
 */
namespace AudioEngine
{
    class DatabaseScope
    {
        private bool sfpPresent;
        private float rxPwr;
        private float txPwr;
        private float temp;
        private float vcc;

        public bool SfpPresent
        {
            get { return sfpPresent; }
            set { sfpPresent = value; }
        }

        public float RxPwr
        {
            get { return rxPwr; }
            set { rxPwr = value; }
        }

        public float TxPwr
        {
            get { return txPwr; }
            set { txPwr = value; }
        }

        public float Temp
        {
            get { return temp; }
            set { temp = value; }
        }

        public float Vcc
        {
            get { return vcc; }
            set { vcc = value; }
        }
    }
}
