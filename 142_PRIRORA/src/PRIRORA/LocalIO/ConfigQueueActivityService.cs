/*
 * Builds a device IO collection in which each IO carries exactly one component, and names each IO
 * by its 1-based position within its card. One static name provider, set to 16 IOs per card and
 * one component per IO, yields the name sequence through CloseStub. The singleton IoBuilder turns
 * each name into an Io numbered from 1 and wraps it in a DeviceIO with a single component.
 * PublishContext passes the same provider over the finished collection, so its inputs and outputs
 * get names from the same sequence, with or without the card prefix.
 */
using System;
using PRIRORA.SolraLor;
using JetBrains.Annotations;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using System.Globalization;
using System.Linq;

namespace PRIRORA.LocalIO
{
    /// <summary>
    /// IODevice Collection with a single Component per IO
    /// </summary>
    [PublicAPI]
    internal sealed class ConfigQueueActivityService : DeviceIOCollection
    {
        #region Constants

        /// <summary>
        /// The IO Type(s)
        /// </summary>
        public const Signals optionsInstance = Signals.ComponentModelFactory;

        /// <summary>
        /// IOs per card; given to the name provider as IOPerCard, so IO names restart at "1" every
        /// 16 IOs.
        /// </summary>
        public const int propStoreCollection = 16;

        public const int timerCollection = 1;

        /// <summary>
        /// Components per IO, given to the name provider as ComponentsPerIO; CreateDeviceIO also
        /// builds one component per IO.
        /// </summary>
        public const int rootWindow = 1;

        /// <summary>
        /// Static and shared by IoBuilder and PublishContext, so building and renaming draw on the
        /// same name sequence.
        /// </summary>
        [NotNull]
        private static readonly TemplateContextActivityService ioNameProvider = new IoNameProvider
        {
            ComponentsPerIO = rootWindow,
            IOPerCard = propStoreCollection
        };

        #endregion Constants

        #region Constructors - Implementations

        /// <summary>
        /// Initialize an instance of the <see cref="ConfigQueueActivityService"/> class
        /// </summary>
        /// <param name="subHost">[Required] The targeted Subhost Container for all <see cref="DeviceIO"/> objects created by this instance</param>
        public ConfigQueueActivityService([NotNull] SubHost subHost)
            : base(subHost, IoBuilder.Instance)
        {
        }

        #endregion Constructors - Implementations

        #region Methods

        /// <summary>
        /// Writes names onto the collection's existing inputs and outputs in order; prependPrefix
        /// adds each card's name prefix.
        /// </summary>
        public void PublishContext(bool prependPrefix)
        {
            ioNameProvider.IncreaseAction(this, prependPrefix);
        }

        #endregion Methods

        private sealed class IoBuilder : DeviceIOBuilder
        {
            #region Constructors - Definitions

            private IoBuilder()
            {
            }

            #endregion

            [NotNull]
            public static readonly IoBuilder Instance = new IoBuilder();

            [NotNull]
            public override DeviceIO[] BuildDeviceIO([NotNull] IoFamilyProfile ioFamilyProfile)
            {
                // The Select index counts across all cards, so IO numbers keep rising past 16
                // while the names wrap; index 16 becomes IO number 17 named with the second prefix
                // plus "1".
                var buildDeviceIO = ioNameProvider.CloseStub(true)
                                                  .Select((channelNameStr, ioIndex) => CreateIo(ioFamilyProfile, ioIndex, channelNameStr))
                                                  .Select(CreateDeviceIO);

                return buildDeviceIO.ToArray();
            }

            [NotNull]
            private static Io CreateIo([NotNull] IoFamilyProfile ioFamilyProfile, int ioIndex, [NotNull] string ioName)
            {
                // Converts the 0-based position to a 1-based IO number; index 0 gives IO 1.
                var ioNumber = (ushort)(ioIndex + 1);

                return new Io(ioFamilyProfile.Slot, ioNumber, ioFamilyProfile.IoStyle, ioName, Signals.ComponentModelFactory, 1u);
            }

            [NotNull]
            private static DeviceIO CreateDeviceIO([NotNull] Io io)
            {
                // The single component is always numbered 1 and labelled "1".
                return new DeviceIO(io, new[] { new Component(io, 1, "1", Signals.ComponentModelFactory, 1u) });
            }
        }

        private sealed class IoNameProvider : TemplateContextActivityService
        {
            [NotNull]
            protected override string LoadActivity(int ioIndex)
            {
                // The modulo makes names restart per card; ioIndex 17 gives 17 % 16 + 1 = 2, so
                // "2". Invariant culture keeps the digits the same in any locale.
                var ioNameStr = (ioIndex % IOPerCard + 1).ToString(CultureInfo.InvariantCulture);

                return ioNameStr;
            }
        }
    }
}
