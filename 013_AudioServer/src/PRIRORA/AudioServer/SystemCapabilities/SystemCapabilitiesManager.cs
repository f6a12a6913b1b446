using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.SystemCapabilities
{
    /// <summary>
    /// The system's capabilities, set up by the server's first start step before any later step
    /// reads them: the system model and the switches that change it.
    /// </summary>
    public class SystemCapabilitiesManager
    {
        private SystemCapabilitiesManager()
        {
            // The model switches live on through their subscription to the model's ModelChanged.
            new global::AudioServer.DockingPaneEditor(Singleton<SystemModel>.Instance);
        }

        /// <summary>
        /// Raised when the number of regulars of a regularity the system allows in use changes.
        /// </summary>
        public event EventHandler<AssignerRegularityEventArgs> LimitedNumRegularsChanged;

        /// <summary>
        /// Raised when the number of regulars of a regularity the DSP resources allow changes.
        /// </summary>
        public event EventHandler<AssignerRegularityEventArgs> DspLimitedNumRegularsChanged;

        /// <summary>
        /// How many regulars of <paramref name="regularity"/> the system allows in use: every regular the
        /// regularity has (NetworkTypes' ranges file gives the counts; no file gives a lower limit).
        /// </summary>
        public int LimitedNumRegulars(AssignerRegularity regularity)
        {
            return regularity.NumRegulars();
        }

        /// <summary>
        /// How many regulars of <paramref name="regularity"/> the DSP resources allow: every regular the
        /// regularity has, as for <see cref="LimitedNumRegulars"/>.
        /// </summary>
        public int DspLimitedNumRegulars(AssignerRegularity regularity)
        {
            return regularity.NumRegulars();
        }

        /// <summary>
        /// True while the console is in interop mode (cross-model showfile compatibility), which
        /// the interop manager enters and leaves through this class before its own state follows.
        /// </summary>
        public bool InInteropMode { get; private set; }

        public void EnterInteropMode()
        {
            InInteropMode = true;
        }

        public void ExitInteropMode()
        {
            InInteropMode = false;
        }
    }
}
