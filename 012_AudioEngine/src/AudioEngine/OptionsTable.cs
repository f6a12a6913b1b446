using System.Linq;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    ///     Container for all parameters of interest in the parsed status data from the options card.
    /// </summary>
    internal class OptionsTable
    {
        #region Fields

        /// <summary>
        /// These are plain holders with no validation. Every reading defaults to 0 and SfpPresent
        /// defaults to false until set.
        /// </summary>
        private bool _sfpPresent;
        /// <summary>
        /// The received power is in the same microwatt units that WindowLayout.PrintStub classifies
        /// against.
        /// </summary>
        private float _rxPwr;
        private float _txPwr;
        private float _temp;
        private float _vcc;

        #endregion Fields

        #region Properties

        /// <summary>
        ///     Gets or sets a value indicating whether an SFP is currently present.
        /// </summary>
        public bool SfpPresent
        {
            get { return _sfpPresent; }
            set { _sfpPresent = value; }
        }

        /// <summary>
        ///     Gets or sets the received optical-power in uW.
        /// </summary>
        public float RxPwr
        {
            get { return _rxPwr; }
            set { _rxPwr = value; }
        }

        /// <summary>
        ///     Gets or sets the transmitted optical-power in uW.
        /// </summary>
        public float TxPwr
        {
            get { return _txPwr; }
            set { _txPwr = value; }
        }

        /// <summary>
        ///     Gets or sets the SFP temperature in degrees deg C.
        /// </summary>
        public float Temp
        {
            get { return _temp; }
            set { _temp = value; }
        }

        /// <summary>
        ///     Gets or sets the SFP supply voltage in Volts.
        /// </summary>
        public float Vcc
        {
            get { return _vcc; }
            set { _vcc = value; }
        }

        #endregion Properties
    }
}
