/*
 * A plain holder for a presence flag, SfpPresent, and four float readings, RxPwr, TxPwr, Temp and
 * Vcc; each property reads and writes its backing field with no validation.
 */
using Blacklight;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.CommonLib;
using PRIRORA.CommonLib.StaticHelpers;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.Options;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine {
    internal class DockingPaneSite {
        /// <summary>
        /// Starts false and the readings start at 0. Nothing links the readings to the flag, so
        /// they keep their last values when SfpPresent becomes false.
        /// </summary>
        private bool sfpPresent;
        private float rxPwr;
        private float txPwr;
        private float temp;
        private float vcc;

        public bool SfpPresent
        {
            get => sfpPresent;
            set => sfpPresent = value;
        }

        public float RxPwr
        {
            get => rxPwr;
            set => rxPwr = value;
        }

        public float TxPwr
        {
            get => txPwr;
            set => txPwr = value;
        }

        public float Temp
        {
            get => temp;
            set => temp = value;
        }

        public float Vcc
        {
            get => vcc;
            set => vcc = value;
        }
    }
}
