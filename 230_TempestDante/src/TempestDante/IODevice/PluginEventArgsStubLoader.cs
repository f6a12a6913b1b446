/*
 * Keeps a Dante device driver in step with browsing changes for its device. The constructor
 * creates a BrowsedDeviceNodeChangeHandler, exposed through LoadControl, and subscribes to its
 * device, channels and channel-label events. A device change copies the device name into the
 * driver, and a channels change re-links browsing channels to the driver's transmitted channels by
 * position. A label change refreshes the name of the matching transmitted channel. Disposing
 * disposes the change handler and drops the driver reference.
 */
using System.Linq;

namespace PRIRORA.TempestDante.IODevice
{
    internal class PluginEventArgsStubLoader : global::IODevice.DirectoryContextRegistryTree
    {
        private PRIRORA.TempestDante.IODevice.DanteDeviceDriver driver;
        private readonly PRIRORA.TempestDante.BrowsedDeviceNodeChangeHandler changeHandler;
        
        /// <summary>
        /// The three static delegates are created lazily on first use and reused for every later
        /// event, so a handler call does not allocate a new delegate each time.
        /// </summary>
        private static System.Func<PRIRORA.DanteDotNet.Browsing.NodeSpecification, SolteRen.Browsing.Device> changedDeviceSelector;
        private static System.Func<PRIRORA.DanteDotNet.Browsing.NodeSpecification, SolteRen.Browsing.Device> changedChannelsDeviceSelector;
        private static System.Func<SolteRen.Browsing.Channel, PRIRORA.TempestDante.IODevice.ITransmittedChannel, PluginConverterStubLoader<SolteRen.Browsing.Channel, PRIRORA.TempestDante.IODevice.ITransmittedChannel>> channelPairFactory;

        public PluginEventArgsStubLoader(PRIRORA.TempestDante.IODevice.DanteDeviceDriver driver)
        {
            this.driver = driver;
            changeHandler = new PRIRORA.TempestDante.BrowsedDeviceNodeChangeHandler(this.driver.Trace)
            {
                DebugName = this.driver.BrowsedName,
            };
            changeHandler.DeviceChanged += HandleDeviceChanged;
            changeHandler.ChannelsChanged += HandleChannelsChanged;
            changeHandler.LabelsOfChannelChanged += HandleLabelsOfChannelChanged;
        }

        public PRIRORA.TempestDante.BrowsedDeviceNodeChangeHandler LoadControl
        {
            get
            {
                return changeHandler;
            }
        }

        private void HandleDeviceChanged(object sender, PRIRORA.DanteDotNet.Browsing.NodesEventArgs e)
        {
            var nodes = e.Nodes;
            // Uses the first device from the filtered sequence; when there is none, FirstOrDefault
            // gives null and the driver name is left unchanged.
            var changedDevice = Utils.ProcessEventArgsStubLoader.TestStream(nodes.Select(changedDeviceSelector ?? (changedDeviceSelector = SelectChangedDevice)))
                .FirstOrDefault();

            if (changedDevice == null)
            {
                return;
            }

            this.driver.addressPosition = changedDevice.Name;
        }

        private void HandleChannelsChanged(object sender, PRIRORA.DanteDotNet.Browsing.NodesEventArgs e)
        {
            var nodes = e.Nodes;
            var changedDevice = Utils.ProcessEventArgsStubLoader.TestStream(nodes.Select(changedChannelsDeviceSelector ?? (changedChannelsDeviceSelector = SelectChangedChannelsDevice)))
                .FirstOrDefault();

            if (changedDevice == null)
            {
                return;
            }

            // Channels are linked below by position, and Zip stops at the shorter sequence. For
            // example, with 4 browsing channels and 2 transmitted channels, only the first 2
            // browsing channels are linked and the other 2 are ignored.
            var browsingChannels = changedDevice.Channels;

            // A changed device with no channel collection leaves the existing links as they are.
            if (browsingChannels == null)
            {
                return;
            }

            // Copy the array.
            var browsingChannelList = browsingChannels.ToArray();

            // The transmitted channels of the device.
            var transmittedChannels = this.driver.DanteDeviceIO.OfType<PRIRORA.TempestDante.IODevice.ITransmittedChannel>();

            // Zip the two.
            var zippedChannels = browsingChannelList.Zip(transmittedChannels, channelPairFactory ?? (channelPairFactory = CreateChannelPair));

            // Attach browsing channels to transmitted channels.
            foreach (PluginConverterStubLoader<SolteRen.Browsing.Channel, PRIRORA.TempestDante.IODevice.ITransmittedChannel> channelPair in zippedChannels)
            {
                // Set the browsing channel.
                channelPair.txChannel.BrowsingChannel = channelPair.browsedChannel;
            }
        }

        private void HandleLabelsOfChannelChanged(object sender, PRIRORA.TempestDante.BrowsedChannelEventArgs e)
        {
            // The matcher captures the browsed channel so that its Matches method can serve as the
            // predicate. It compares with ==, which is reference equality unless the Channel type
            // overloads it.
            var matcher = new ChannelMatcher();
            matcher.browsedChannel = e.Channel;
            // Only the first matching transmitted channel is refreshed; if no channel is linked to
            // this browsing channel, nothing happens.
            var txChannel = this.driver.DanteDeviceIO.OfType<PRIRORA.TempestDante.IODevice.ITransmittedChannel>().FirstOrDefault(matcher.Matches);

            // if it exists.
            if (txChannel != null)
            {
                txChannel.RefreshName();
            }
        }

        private sealed class ChannelMatcher
        {
            public SolteRen.Browsing.Channel browsedChannel;

            public bool Matches(PRIRORA.TempestDante.IODevice.ITransmittedChannel txChannel) => txChannel.BrowsingChannel == this.browsedChannel;
        }

        /// <summary>
        /// Managed cleanup happens only when disposing is true, and the finally ensures base
        /// disposal runs even if disposing the change handler throws.
        /// </summary>
        protected override void InsertPane(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Dispose of this plugin's device change handler.
                    changeHandler.Dispose();
                    // Set to null so that we don't accidentally attempt to use it when it's disposed
                    driver = null;
                }
            }
            finally
            {
                base.InsertPane(disposing);
            }
        }

        /// <summary>
        /// Both selectors return the node's Device, and each backs its own cached delegate.
        /// </summary>
        private static SolteRen.Browsing.Device SelectChangedDevice(PRIRORA.DanteDotNet.Browsing.NodeSpecification node) => node.Device;
        private static SolteRen.Browsing.Device SelectChangedChannelsDevice(PRIRORA.DanteDotNet.Browsing.NodeSpecification node) => node.Device;

        private static PluginConverterStubLoader<SolteRen.Browsing.Channel, PRIRORA.TempestDante.IODevice.ITransmittedChannel> CreateChannelPair
            (SolteRen.Browsing.Channel browsedChannel, PRIRORA.TempestDante.IODevice.ITransmittedChannel txChannel)
            => new PluginConverterStubLoader<SolteRen.Browsing.Channel, PRIRORA.TempestDante.IODevice.ITransmittedChannel>(browsedChannel, txChannel);
    }
}
