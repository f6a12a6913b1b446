/*
 * A mutable holder for a presence flag and four float readings; it does no validation, so until
 * they are set the values are false and 0.
 */
namespace AudioEngine
{
    internal class ConditionFactory
    {
        private bool sfpPresent;
        private float rxPwr;
        private float txPwr;
        private float temp;
        private float vcc;

        /// <summary>
        /// Values are only filled in by callers through the setters; nothing here reads or checks
        /// them.
        /// </summary>
        public ConditionFactory() { }
        public bool SfpPresent { get { return sfpPresent; } set { sfpPresent = value; } }
        public float RxPwr { get { return rxPwr; } set { rxPwr = value; } }
        public float TxPwr { get { return txPwr; } set { txPwr = value; } }
        public float Temp { get { return temp; } set { temp = value; } }
        public float Vcc { get { return vcc; } set { vcc = value; } }
    }
}
