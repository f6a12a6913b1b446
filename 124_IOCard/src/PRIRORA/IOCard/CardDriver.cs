/*
 * Builds and owns the channel objects of one card and keeps their network status in step with the
 * card's state. A host constructs the driver with the card's base address in host memory, then
 * calls the Build methods with shared enumerators of device IOs. Each build takes its count from
 * the Configuration, records the taken IOs as inputs or outputs, stamps them with the current
 * status and registers channel objects over them. Whenever IsFitted or IsActive changes, one
 * status is recomputed and pushed to every recorded IO. Memory words are kept in a dictionary
 * keyed by local address, starting with the test mode word.
 */
#region using

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.IOCard.Adc;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.IOCard
{
    /// <summary>
    /// Driver for one card: builds its ADC, DAC and RENSAVIA channel objects from device IO enumerators,
    /// keeps a map of its memory words by local address, and pushes one shared network status to
    /// every channel it owns.
    /// </summary>
    public sealed class CardDriver : Card, IHasFirmware
    {
        /// <summary>
        /// Dictionary.Add throws ArgumentException on a repeated key, so every word registered here
        /// needs a distinct LocalAddress.
        /// </summary>
        private readonly Dictionary<uint, WordInMemory> wordsInMemory = new Dictionary<uint, WordInMemory>();
        private readonly IHostsIOCards parentHost;
        /// <summary>
        /// Every device IO taken by BuildAdcs or BuildRensaviaInputPairs is appended here in build
        /// order, and ChangeState restamps the whole list.
        /// </summary>
        private readonly List<DeviceIO> deviceInputs = new List<DeviceIO>(16);
        /// <summary>
        /// Holds the IOs taken by BuildDacs and BuildRensaviaOutputPairs.
        /// </summary>
        private readonly List<DeviceIO> deviceOutputs = new List<DeviceIO>(16);
        private int firmwareVersion;
        private ushort addressInHostMemory;

        private Configuration configuration;
        /// <summary>
        /// The four channel collections stay null until the matching Build method has run.
        /// </summary>
        private IEnumerable<CardInput> adcs;
        private IEnumerable<Dac> dacs;
        private IEnumerable<RensaviaInputPair> rensaviaInputPairs;
        private IEnumerable<RensaviaOutputPair> rensaviaOutputPairs;
        private LockedWord testModeWord;
        /// <summary>
        /// Backing delegate for FirmwareVersionChanged; it is replaced only by compare-exchange in
        /// the event accessors and is cleared on dispose.
        /// </summary>
        private EventHandler firmwareVersionChanged;

        public CardDriver(IHostsIOCards host, ushort cardIndex, ushort addressInHostMemory, Configuration configuration)
        {
            this.parentHost = host;
            GlobalIndex = cardIndex;
            AddressInHostMemory = addressInHostMemory;

            IOCardConfiguration = configuration;
            // The test mode word sits 49 past the card's base address, e.g. base 256 gives 305. It
            // is written to memory each time the card becomes active.
            TestModeWord = new LockedWord(host, (uint)(addressInHostMemory + 49), 0x0000);
            this.wordsInMemory.Add(this.TestModeWord.LocalAddress, this.TestModeWord);
        }

        public override SeverityTraceSource Trace
        {
            get
            {
                var host = this.parentHost;
                // Uses the host's trace source, so every card on one host shares it; it is null
                // when there is no host.
                return host == null ? null : host.Trace;
            }
        }

        public IHostsIOCards CardHost
        {
            get { return this.parentHost; }
        }

        public ushort AddressInHostMemory
        {
            get
            {
                return this.addressInHostMemory;
            }
            private set
            {
                this.addressInHostMemory = value;
            }
        }

        public Configuration IOCardConfiguration
        {
            get
            {
                return configuration;
            }

            set { this.configuration = value; }
        }

        public int FirmwareVersion
        {
            get
            {
                return this.firmwareVersion;
            }
            set
            {
                // Assigning the current value does nothing, so FirmwareVersionChanged fires only
                // on a real change.
                if (this.firmwareVersion == value) return;
                this.firmwareVersion = value;
                OnFirmwareVersionChanged();
            }
        }

        public IEnumerable<DeviceIO> DeviceInputs
        {
            get
            {
                // Returns the live list, so a caller holding this enumerable also sees IOs added
                // by later builds.
                return this.deviceInputs;
            }
        }

        public IEnumerable<DeviceIO> DeviceOutputs
        {
            get
            {
                return this.deviceOutputs;
            }
        }

        public IEnumerable<CardInput> Adcs
        {
            get
            {
                return this.adcs;
            }
            private set
            {
                this.adcs = value;
            }
        }

        internal IEnumerable<Dac> Dacs
        {
            get
            {
                return this.dacs;
            }
            private set
            {
                this.dacs = value;
            }
        }

        internal IEnumerable<RensaviaInputPair> RensaviaInputPairs
        {
            get
            {
                return this.rensaviaInputPairs;
            }
            private set
            {
                this.rensaviaInputPairs = value;
            }
        }

        internal IEnumerable<RensaviaOutputPair> RensaviaOutputPairs
        {
            get
            {
                return this.rensaviaOutputPairs;
            }
            private set
            {
                this.rensaviaOutputPairs = value;
            }
        }

        public Dictionary<uint, WordInMemory> WordsInMemory
        {
            get
            {
                return this.wordsInMemory;
            }
        }

        public LockedWord TestModeWord
        {
            get
            {
                return this.testModeWord;
            }
            private set
            {
                testModeWord = value;
            }
        }

        private NetworkStatus GetNetworkExchangeStatus()
        {
            // A card counts as online when active; on a console (real or pretended) it must also
            // be fitted, so off-console an unfitted but active card still reports Online.
            bool connectedToNetworkAndOnline = this.IsActive;

            if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
            {
                connectedToNetworkAndOnline &= this.IsFitted;
            }

            return connectedToNetworkAndOnline ? NetworkStatus.Online : NetworkStatus.Offline;
        }

        internal BitFieldWord CreateRegister(string name, Offsets register, bool startAtEnd = false, bool rensaviaInputs = false)
        {
            // The register offset is added to the card base, e.g. base 256 with an offset of value
            // 3 gives host address 259.
            var address = this.AddressInHostMemory + (uint)register;
            var result = new OneBitPerParameterWord(this.CardHost, address, name, startAtEnd, rensaviaInputs);
            return result;
        }

        internal BitFieldWord CreateChoiceRegister<T>(string name, Offsets register, T parameterTag) where T : struct
        {
            var address = this.AddressInHostMemory + (uint)register;
            // Uses the same addressing as CreateRegister but a two-bits-per-parameter word, with
            // parameterTag passed through unchanged.
            var result = new TwoBitsPerParameterWord<T>(this.CardHost, address, name, parameterTag);
            return result;
        }

        internal void BuildAdcs(IEnumerator<DeviceIO> deviceInputEnumerator)
        {
            // Take reads from a shared enumerator, so the build order of ADCs, DACs and RENSAVIA pairs
            // decides which device IOs each receives; its result is passed where an array is
            // expected, so it must be materialised once and reused.
            var adcDeviceInputs = deviceInputEnumerator.Take(this.IOCardConfiguration.NumAdcs);
            // Records the IOs and stamps them with the current network status before channel
            // objects are created over them.
            AddDeviceInputs(adcDeviceInputs);
            var ioNames = this.CardHost.MakeAdcNames(this, adcDeviceInputs.Select(x => x.NetIO));
            this.Adcs = CardInput.RegisterNew(this, adcDeviceInputs, ioNames);
            foreach (var adc in Adcs)
            {
                // Every ADC starts with its limiter parameter disabled.
                adc.LimiterParameter.IsEnabled = false;
            }
            // Registration is skipped when the host has no AttentionClearAll controller; otherwise
            // the attention parameters of all ADCs go in as one array.
            var zeroCrossingController = CardHost.AttentionClearAll;
            if (zeroCrossingController != null)
            {
                var zeroCrossingParameters = Adcs.Select(x => x.AttentionParameter);
                zeroCrossingController.Register(zeroCrossingParameters.ToArray());
            }
        }

        internal void BuildDacs(IEnumerator<DeviceIO> deviceOutputEnumerator)
        {
            // Follows the BuildAdcs pattern on the output side, without the limiter or attention
            // set-up.
            var dacDeviceInputs = deviceOutputEnumerator.Take(this.IOCardConfiguration.NumDacs);
            AddDeviceOutputs(dacDeviceInputs);
            var ioNames = this.CardHost.MakeDacNames(this, dacDeviceInputs.Select(x => x.NetIO));
            this.Dacs = Dac.RegisterNew(this, dacDeviceInputs, ioNames);
        }

        internal void BuildRensaviaInputPairs(IEnumerator<DeviceIO> deviceInputEnumerator)
        {
            // RENSAVIA channels are handled in pairs, so 16 RENSAVIA inputs take 8 device IOs; an odd count
            // drops the last channel.
            var deviceInputs = deviceInputEnumerator.Take(this.IOCardConfiguration.NumRensaviaInputs / 2);
            AddDeviceInputs(deviceInputs);
            // Unlike ADCs and DACs, the pairs are registered without host-made names.
            this.RensaviaInputPairs = RensaviaInputPair.RegisterNew(this, deviceInputs);
        }

        internal void BuildRensaviaOutputPairs(IEnumerator<DeviceIO> deviceOutputEnumerator)
        {
            // With pairs, Standard053's 16 RENSAVIA outputs take 8 device IOs.
            var deviceOutputs = deviceOutputEnumerator.Take(this.IOCardConfiguration.NumRensaviaOutputs / 2);
            AddDeviceOutputs(deviceOutputs);
            this.RensaviaOutputPairs = RensaviaOutputPair.RegisterNew(this, deviceOutputs);
        }

        private void AddDeviceInputs(DeviceIO[] deviceIOs)
        {
            this.deviceInputs.AddRange(deviceIOs);
            // New IOs get the status immediately, without waiting for the next IsFitted or
            // IsActive change.
            SetNetworkStatusOnDeviceIOs(deviceIOs);
        }

        private void AddDeviceOutputs(DeviceIO[] deviceIOs)
        {
            this.deviceOutputs.AddRange(deviceIOs);
            SetNetworkStatusOnDeviceIOs(deviceIOs);
        }

        internal void AddWordsToCodeHandler(IEnumerable<WordInMemory> frames)
        {
            foreach (var wordInMemory in frames)
            {
                // Throws ArgumentException if a frame reuses an address that is already present,
                // e.g. 305 when the test mode word sits at base 256 plus 49.
                WordsInMemory.Add(wordInMemory.LocalAddress, wordInMemory);
            }
        }

        protected override void HandleIsFittedChanged()
        {
            base.HandleIsFittedChanged();
            // IsFitted only affects the status on a console, but the status is recomputed for all
            // IOs in either case.
            ChangeState();
        }

        protected override void HandleIsActiveChanged()
        {
            base.HandleIsActiveChanged();
            if (IsActive)
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "{0}: become active, so writing {1}", this, TestModeWord);
                // The write happens before the status refresh, so within this method the test mode
                // word reaches memory before the IOs report Online.
                TestModeWord.WriteCurrentValueToMemory();
            }
            ChangeState();
        }

        private void ChangeState()
        {
            // Inputs come first, then outputs, so that one status value covers both lists.
            var foo = Enumerables.Flatten(deviceInputs, deviceOutputs);
            SetNetworkStatusOnDeviceIOs(foo);
        }

        private void SetNetworkStatusOnDeviceIOs(IEnumerable<DeviceIO> deviceIOs)
        {
            // The status is computed once before the loop, so every IO in the batch gets the same
            // value.
            var networkStatus = GetNetworkExchangeStatus();
            foreach (var deviceIO in deviceIOs)
            {
                deviceIO.NetIO.NetStatus = networkStatus;
            }
        }

        public override string ToString()
        {
            // For example, a host that formats as H with GlobalIndex 3 gives H.IOCard[3].
            return string.Format("{0}.IOCard[{1}]", this.parentHost, GlobalIndex);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Channel collections are disposed before the memory map is cleared.
                    // base.Dispose runs in the finally block even if one of these calls throws.
                    this.Adcs.DisposeAll();
                    this.Dacs.DisposeAll();
                    this.RensaviaInputPairs.DisposeAll();
                    this.RensaviaOutputPairs.DisposeAll();
                    WordsInMemory.Clear();
                    firmwareVersionChanged = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        public event EventHandler FirmwareVersionChanged
        {
            add
            {
                // This is a lock-free add. Combine is retried whenever another thread replaced the
                // delegate between the read and the compare-exchange.
                EventHandler handler2;
                EventHandler firmwareVersionChanged = this.firmwareVersionChanged;
                do
                {
                    handler2 = firmwareVersionChanged;
                    EventHandler handler3 = (EventHandler)Delegate.Combine(handler2, value);
                    firmwareVersionChanged = Interlocked.CompareExchange(ref this.firmwareVersionChanged, handler3, handler2);
                }
                while (firmwareVersionChanged != handler2);
            }

            remove
            {
                // Uses the same retry loop with Delegate.Remove; removing a handler that is not
                // attached leaves the delegate unchanged.
                EventHandler handler2;
                EventHandler firmwareVersionChanged = this.firmwareVersionChanged;
                do
                {
                    handler2 = firmwareVersionChanged;
                    EventHandler handler3 = (EventHandler)Delegate.Remove(handler2, value);
                    firmwareVersionChanged = Interlocked.CompareExchange(ref this.firmwareVersionChanged, handler3, handler2);
                }
                while (firmwareVersionChanged != handler2);
            }
        }

        private void OnFirmwareVersionChanged()
        {
            // The delegate is copied to a local so that a concurrent removal after the null check
            // cannot leave a null delegate to invoke.
            var handler = this.firmwareVersionChanged;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
