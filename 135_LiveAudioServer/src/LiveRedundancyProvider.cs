/*
 * Forces redundancy on for every primary MADI port of the MADI buffer controller while the sample
 * rate is 192 kHz. The constructor reads the console sample rate, which must already be known,
 * computes the flag, and subscribes to the controller's sample-rate-changed and cleared-snapshot
 * events, each of which recomputes it. Every assignment to ForcingRedundancyOn pushes the value to
 * each port's RedundancyEnabledStateFunction, even when the value has not changed.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AudioServer.IO;
using PRIRORA.BulkIO.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    public class LiveRedundancyProvider
    {
        private readonly BulkIOFamilyController _globalMadiBufferCardsController;
        private bool _forcingRedundancyOn;
        private SampleRate _sampleRate;

        public LiveRedundancyProvider(BulkIOFamilyController globalMadiBufferIoController)
        {
            PriroraAssert.Assert(globalMadiBufferIoController != null);
            // The next lines read SampleRate.Value, which throws if no rate is set, so the rate
            // must be known before construction.
            PriroraAssert.Assert(ConsoleSampleRateStatus.Instance.SampleRate.HasValue);
            _globalMadiBufferCardsController = globalMadiBufferIoController;
            _sampleRate = ConsoleSampleRateStatus.Instance.SampleRate.Value;
            // Assigning through the property pushes the initial flag to the ports before any event
            // arrives.
            ForcingRedundancyOn = ForceRedundancyOn();
            _globalMadiBufferCardsController.SampleRateChanged += OnSampleRateChanged;
            _globalMadiBufferCardsController.ClearedSnapshotData += OnClearedSnapshot;
        }

        private bool ForceRedundancyOn()
        {
            return _sampleRate == SampleRate.Sr192KHz;
        }

        public BulkIOFamilyController LocalMadiBufferIOController
        {
            get { return _globalMadiBufferCardsController; }
        }

        private IEnumerable<RedundancyEnabledStateFunction> RedundancyEnabledFunctions
        {
            get
            {
                // The ports are enumerated again on each push, so ports present at that time
                // receive the flag.
                return _globalMadiBufferCardsController.MadiPortRangeControllers.SelectMany(r => r.PrimaryMadiPortControllers.Select(p => p.RedundancyEnabledStateFunction));
            }
        }

        public bool ForcingRedundancyOn
        {
            get { return _forcingRedundancyOn; }
            protected set
            {
                _forcingRedundancyOn = value;
                OnForcingRedundancyOnChange();
            }
        }

        /// <summary>
        /// Only the sample-rate handler goes through this virtual method; the constructor and the
        /// cleared-snapshot handler set the property directly, so an override does not affect those
        /// two paths.
        /// </summary>
        public virtual void UpdateForcingRedundancy()
        {
            ForcingRedundancyOn = ForceRedundancyOn();
        }

        protected void OnForcingRedundancyOnChange()
        {
            foreach (var f in RedundancyEnabledFunctions)
            {
                f.ForcingRedundancyOn = _forcingRedundancyOn;
            }
        }

        void OnSampleRateChanged(object sender, SampleRateEventArgs e)
        {
            // The stored rate comes from the event arguments, not from ConsoleSampleRateStatus; a
            // change from 48 kHz to 192 kHz makes the flag true and pushes it to the ports.
            _sampleRate = e.SampleRate;
            UpdateForcingRedundancy();
        }

        void OnClearedSnapshot(object sender, System.EventArgs e)
        {
            // Recomputes from the last stored rate and pushes the result to the ports again after
            // the controller clears its snapshot data.
            ForcingRedundancyOn = ForceRedundancyOn();
        }
    }
}
