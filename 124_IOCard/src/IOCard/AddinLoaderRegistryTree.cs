using MemoryDeviceRegistry = IODevice.Memory.DomainProviderRegistryTree;
namespace PRIRORA.IOCard
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using PRIRORA.IODevice;
    using PRIRORA.IODevice.Memory;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.Severity;
    using Utils;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Represents a Audio Digital Periphery Input/Output Card (ADPIOC).
    /// </summary>
    public sealed class AddinLoaderRegistryTree : EmulatorServiceRegistryTree, BuilderCollectionRegistryTree
    {
        private readonly ConnectionStackRegistryTree cancelID;
        private int optionsAndcancelInitialized;
        private EventHandler a;
        private ushort activeFilterAndcancelInitialized;
        private RegistryQueueRegistryTree logEnabledAndcancelInitialized;
        private IEnumerable<EmulatorTreeRegistryTree> managerHandleAndcancelInitialized;
        private IEnumerable<DriveScopeRegistryTree> cancelHandleAndcancelInitialized;
        private IEnumerable<PageSerializerRegistryTree> idSetAndcancelInitialized;
        private IEnumerable<StreamStackRegistryTree> timerHandleAndcancelInitialized;
        private MemoryDeviceRegistry currentMessageAndcancelInitialized;
        private readonly Dictionary<uint, IODevice.Memory.DialogManagerRegistryTree> managerTokenAndcancelInitialized
            = new Dictionary<uint, IODevice.Memory.DialogManagerRegistryTree>();
        private readonly List<PaneContextRegistryTree> categoryLengthAndcancelInitialized
            = new List<PaneContextRegistryTree>(16);

        private readonly List<PaneContextRegistryTree> syncObjectSetAndcancelInitialized
            = new List<PaneContextRegistryTree>(16);

        public AddinLoaderRegistryTree(ConnectionStackRegistryTree urlList, ushort cancelInitialized,
            ushort parentVersion, RegistryQueueRegistryTree childUrl)
        {
            cancelID = urlList;
            GlobalIndex = cancelInitialized;
            AddressInHostMemory = parentVersion;
            IOCardConfiguration = childUrl;

            // The test mode register sits 49 above the card's base, so a card at base 0x100 puts
            // it at 0x131; its dictionary key comes from the register's own TestContext.
            TestModeWord = new MemoryDeviceRegistry(
                urlList, (uint)(parentVersion + 49u),
                (ushort)0); // Test Mode Word
            // Seeded here so the test mode register is always in the diagnostic register map; a
            // later register with the same TestContext makes Add throw.
            managerTokenAndcancelInitialized.Add(TestModeWord.TestContext, TestModeWord);
        }

        public override SeverityTraceSource Trace
        {
            get
            {
                // Copies the owner into a local so the null check and the Trace read use the same
                // reference.
                ConnectionStackRegistryTree b;
                return (b = cancelID) == null ? null : b.Trace;
            }
        }

        /// <summary>
        /// Gets the owner ADPIO device.
        /// </summary>
        public ConnectionStackRegistryTree AddMenuAndTestStream
        {
            get
            {
                return cancelID;
            }
        }

        /// <summary>
        /// Gets the base address of this instance memory map.
        /// </summary>
        public ushort AddressInHostMemory
        {
            get
            {
                return activeFilterAndcancelInitialized;
            }

            private set
            {
                activeFilterAndcancelInitialized = value;
            }
        }

        /// <summary>
        /// Provides intrusive and non-intrusive service to apply configuration to this instance.
        /// </summary>
        /// <remarks>
        /// The Device Configuration typically establishes the configuration settings (e.g.
        /// sample frequency, etc.) for the device driver and reverts a device configuration for
        /// a given device to their default settings. But this property
        ///  is implemented to provide configuration settings without having restore
        /// the default settings for a given device.
        /// </remarks>
        public RegistryQueueRegistryTree IOCardConfiguration
        {
            get
            {
                return logEnabledAndcancelInitialized;
            }

            set
            {
                logEnabledAndcancelInitialized = value;
            }
        }
        public int FirmwareVersion
        {
            get
            {
                return optionsAndcancelInitialized;
            }

            set
            {
                // Setting the same version again raises no event, so subscribers hear only real
                // changes.
                if (optionsAndcancelInitialized == value)
                {
                    return;
                }

                optionsAndcancelInitialized = value;
                DeployConfigAndTestStream();
            }
        }

        /// <summary>
        /// Gets the input channels available on this instance.
        /// </summary>
        public IEnumerable<PaneContextRegistryTree> UnregisterXmlFileAndTestStream
        {
            get
            {
                return categoryLengthAndcancelInitialized;
            }
        }

        /// <summary>
        /// Gets the output channels available on this instance.
        /// </summary>
        public IEnumerable<PaneContextRegistryTree> CopyEmulatorAndTestStream
        {
            get
            {
                return syncObjectSetAndcancelInitialized;
            }
        }

        /// <summary>
        /// Gets the collection of ADC (audio analog to digital converter) on this instance.
        /// </summary>
        public IEnumerable<EmulatorTreeRegistryTree> Adcs
        {
            get
            {
                return managerHandleAndcancelInitialized;
            }

            private set
            {
                managerHandleAndcancelInitialized = value;
            }
        }

        /// <summary>
        /// Gets the collection of DAC (audio digital to analog converter) on this instance.
        /// </summary>
        internal IEnumerable<DriveScopeRegistryTree> Dacs
        {
            get
            {
                return cancelHandleAndcancelInitialized;
            }

            private set
            {
                cancelHandleAndcancelInitialized = value;
            }
        }

        /// <summary>
        /// Gets the collection of RENSAVIA stereo pair inputs on this instance.
        /// </summary>
        internal IEnumerable<PageSerializerRegistryTree> RensaviaInputPairs
        {
            get
            {
                return idSetAndcancelInitialized;
            }

            private set
            {
                idSetAndcancelInitialized = value;
            }
        }

        /// <summary>
        /// Gets the collection of RENSAVIA stereo pair outputs on this instance.
        /// </summary>
        internal IEnumerable<StreamStackRegistryTree> RensaviaOutputPairs
        {
            get
            {
                return timerHandleAndcancelInitialized;
            }

            private set
            {
                timerHandleAndcancelInitialized = value;
            }
        }

        /// <summary>
        /// Gets the Device Registers for test mode and self-diagnostics.
        /// </summary>
        public Dictionary<uint, DialogManagerRegistryTree> ReduceQueueAndTestStream
        {
            get
            {
                return managerTokenAndcancelInitialized;
            }
        }

        /// <summary>
        /// Gets the Device Registers for Test Mode,
        /// </summary>
        public MemoryDeviceRegistry TestModeWord
        {
            get
            {
                return currentMessageAndcancelInitialized;
            }

            private set
            {
                currentMessageAndcancelInitialized = value;
            }
        }

        /// <summary>
        /// Offline whenever HideGroup is false; on a console (real or pretended) the base class's
        /// condition must also hold.
        /// </summary>
        private NetworkStatus GenerateMethodAndTestStream
        {
            get
            {
                var online = HideGroup;

                if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
                {
                    online &= base.UncheckPackageAndTestStream;
                }

                return online
                    ? NetworkStatus.Online
                    : NetworkStatus.Offline;
            }
        }

        /// <summary>
        /// Creates an <see cref="AspectLayoutRegistryTree"/>
        /// instance that targets a read-write or read-only bit field
        /// of a 16-bit device register of type <see cref="ushort"/>,
        /// where the device register is a physical (i.e.
        /// FPGA, ASIC, microprocessor) device register memory mapped
        /// with an addressable, synchronous serial bus, networked device protocol, etc.
        /// </summary>
        /// <param name="instanceDmnctdPath">
        /// The DMNCTD path of the CardInstance attribute where this method applies.
        /// </param>
        /// <param name="registerOffset">
        /// The memory offset of the targetted read or read-write register (e.g. REGA).
        /// </param>
        /// <param name="instanceReadOnly">
        /// A flag indicating if the Card Instance has read-only access to the device register.  Default is read-write access.
        /// </param>
        /// <param name="writeBack">
        /// A flag indicating if a write-back sequence is required to modify the device register.
        /// </param>
        internal AspectLayoutRegistryTree RegisterMenuItemAndTestStream(string instanceDmnctdPath,
            TreeNodeTypeRegistryTree registerOffset, bool instanceReadOnly = false, bool writeBack = false)
        {
            // The absolute address is the card base plus the register offset, computed in uint so
            // a sum past 65535 keeps its full value.
            var registerAddress = (uint)(AddressInHostMemory + (uint)registerOffset);
            return new ControlInfoRegistryTree(AddMenuAndTestStream, registerAddress, instanceDmnctdPath, instanceReadOnly, writeBack);
        }

        /// <summary>
        /// Creates an <see cref="SelectionLoaderRegistryTree{T}"/>
        /// instance that targets a 16-bit numeric device register of type <see cref="ushort"/>,
        /// where the device register is a physical (i.e.
        /// FPGA, ASIC, microprocessor) device register memory mapped
        /// with an addressable, synchronous serial bus, networked device protocol, etc.
        /// </summary>
        /// <typeparam name="T">
        /// The numeric type of the system register within the register object.
        /// </typeparam>
        /// <param name="instanceDmnctdPath">
        /// The DMNCTD path of the Card Instance attribute where this method applies.
        /// </param>
        /// <param name="registerOffset">
        /// The memory offset of the targetted read or read-write register (e.g. REGA).
        /// </param>
        /// <param name="defaultValue">
        /// The default value of the register.
        /// </param>
        internal AspectLayoutRegistryTree FormatImageAndTestStream<T>(string instanceDmnctdPath,
            TreeNodeTypeRegistryTree registerOffset, T defaultValue) where T : struct
        {
            var register = AddressInHostMemory + (uint)registerOffset;
            return new SelectionLoaderRegistryTree<T>(AddMenuAndTestStream, register, instanceDmnctdPath, defaultValue);
        }

        internal void SortPluginAndTestStream(IEnumerator<PaneContextRegistryTree> channels)
        {
            // The configured ADC count limits how many channels are taken from the enumerator,
            // which is shared with the other setup calls, so the order of those calls decides
            // which channels each one gets.
            var numberedChannels = DialogInfoStubLoader.ConnectWindow(channels, (int)IOCardConfiguration.HideMethod);
            OrderTeltanexAndTestStream(numberedChannels);
            // The owner device builds the converter from the channels' DeleteProcessAndTestStream
            // objects before the ADC wrappers are joined to the channels.
            var adc = AddMenuAndTestStream.DisableResource(this,
                numberedChannels.Select(ch => ch.DeleteProcessAndTestStream));
            Adcs = EmulatorTreeRegistryTree.JoinServerAndTestStream(this, numberedChannels, adc);
            // Every new ADC starts with DisposeCommandAndTestStream disabled.
            foreach (var x in Adcs)
            {
                x.DisposeCommandAndTestStream.IsEnabled = false;
            }

            // Skipped when the owner has no AttentionClearAll; ToArray fixes the set once, so
            // later enumeration is not repeated.
            AddMenuAndTestStream.AttentionClearAll?.AddStoreAndTestStream
            (Adcs.Select(ch => ch.CloneEditorAndTestStream).ToArray());
        }

        internal void DeployQueueAndTestStream(IEnumerator<PaneContextRegistryTree> channels)
        {
            // DAC setup takes the next ExtractBuilder channels and registers them as outputs.
            var numberedChannels = DialogInfoStubLoader.ConnectWindow(channels, (int)IOCardConfiguration.ExtractBuilder);
            ConnectProcessAndTestStream(numberedChannels);
            var dac = AddMenuAndTestStream.TestSolution(this,
                numberedChannels.Select(ch => ch.DeleteProcessAndTestStream));
            Dacs = DriveScopeRegistryTree.JoinServerAndTestStream(this, numberedChannels, dac);
        }

        internal void PublishActivatorAndTestStream(IEnumerator<PaneContextRegistryTree> channels)
        {
            // Each RENSAVIA pair spans two channels, so a configured count of 8 takes 4 entries; with
            // integer division an odd count drops the last one.
            var numberedChannels = DialogInfoStubLoader.ConnectWindow(channels, IOCardConfiguration.DisposeDirectory / 2);
            OrderTeltanexAndTestStream(numberedChannels);
            RensaviaInputPairs = PageSerializerRegistryTree.JoinServerAndTestStream(this, numberedChannels);
        }

        internal void InsertActivatorAndTestStream(IEnumerator<PaneContextRegistryTree> channels)
        {
            // Same halving as the inputs: a count of 6 takes 3 entries.
            var numberedChannels = DialogInfoStubLoader.ConnectWindow(channels, IOCardConfiguration.ProcessNetwork / 2);
            ConnectProcessAndTestStream(numberedChannels);
            RensaviaOutputPairs = StreamStackRegistryTree.JoinServerAndTestStream(this, numberedChannels);
        }

        /// <summary>
        /// Channels are added to the input list and given the current network status at once, so no
        /// channel waits for the next fitted or active change.
        /// </summary>
        private void OrderTeltanexAndTestStream(PaneContextRegistryTree[] channels)
        {
            categoryLengthAndcancelInitialized.AddRange(channels);
            UpdateProcessAndTestStream(channels);
        }

        private void ConnectProcessAndTestStream(PaneContextRegistryTree[] channels)
        {
            syncObjectSetAndcancelInitialized.AddRange(channels);
            UpdateProcessAndTestStream(channels);
        }

        internal void EnableToolbarAndTestStream(
            IEnumerable<IODevice.Memory.DialogManagerRegistryTree> registers)
        {
            // Throws on a duplicate TestContext, including the one held by the test mode register.
            foreach (var value in registers)
            {
                ReduceQueueAndTestStream.Add(value.TestContext, value);
            }
        }

        protected override void HandleIsFittedChanged()
        {
            // The base state is updated first, so the status recomputed below uses the new value.
            base.HandleIsFittedChanged();
            CloseBitmapAndTestStream();
        }

        protected override void HandleIsActiveChanged()
        {
            base.HandleIsActiveChanged();
            // The test mode register is written only on the change to active, not on deactivation.
            if (HideGroup)
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "{0}: become active, so writing {1}",
                    this, TestModeWord);
                TestModeWord.EditLineAndTestStream();
            }

            // Runs on both activation and deactivation so every channel follows the card's state.
            CloseBitmapAndTestStream();
        }

        private void CloseBitmapAndTestStream()
        {
            // Inputs come before outputs; every channel gets the same status, computed once.
            var channels = FileTypeStubLoader.ConnectWindow(categoryLengthAndcancelInitialized,
                syncObjectSetAndcancelInitialized);
            UpdateProcessAndTestStream(channels);
        }

        private void UpdateProcessAndTestStream(IEnumerable<PaneContextRegistryTree> channels)
        {
            // Read once before the loop so all channels in one call share a single status.
            var status = GenerateMethodAndTestStream;
            foreach (var channel in channels)
            {
                channel.DeleteProcessAndTestStream.NetStatus = status;
            }
        }

        /// <summary>
        /// Returns a <see cref="string"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="string"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return string.Format(
                "{0}.IOCard[{1}]",
                cancelID,
                GlobalIndex);
        }
        protected override void Dispose(bool disposing)
        {
            try
            {
                // The channel group collections are passed on only on explicit disposal; the
                // register map is cleared and subscribers are dropped so the card no longer holds
                // them.
                if (disposing)
                {
                    TextFileTokenStubLoader.ConnectWindow(Adcs);
                    TextFileTokenStubLoader.ConnectWindow(Dacs);
                    TextFileTokenStubLoader.ConnectWindow(RensaviaInputPairs);
                    TextFileTokenStubLoader.ConnectWindow(RensaviaOutputPairs);
                    ReduceQueueAndTestStream.Clear();
                    a = null;
                }
            }
            finally
            {
                // Runs even when a step above throws, so base cleanup always happens.
                base.Dispose(disposing);
            }
        }

        public event EventHandler idMapAndcancelInitialized
        {
            // Lock-free subscription: retries until no other thread has changed the delegate since
            // it was read, so no concurrent add or remove is lost.
            add
            {
                var handler = a;
                EventHandler prev;
                do
                {
                    prev = handler;
                    var next = (EventHandler)Delegate.Combine(prev, value);
                    handler = Interlocked.CompareExchange(ref a, next, prev);
                } while (!ReferenceEquals(handler, prev));
            }
            // Same compare-and-swap loop as add; removing a handler that is not subscribed leaves
            // the list unchanged.
            remove
            {
                var handler = a;
                EventHandler prev;
                do
                {
                    prev = handler;
                    var next = (EventHandler)Delegate.Remove(prev, value);
                    handler = Interlocked.CompareExchange(ref a, next, prev);
                } while (!ReferenceEquals(handler, prev));
            }
        }

        /// <summary>
        /// Invokes the handler list read at that moment, so one removed during the call may still
        /// receive this event.
        /// </summary>
        private void DeployConfigAndTestStream() => a?.Invoke(this, EventArgs.Empty);
    }
}
