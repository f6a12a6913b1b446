/*
 * Builds a device IO collection in which each IO holds two components on consecutive channels, and
 * names each IO after its channel pair, such as "1/2". One static name provider, set to 4 IOs per
 * card and 2 components per IO, produces the names, and GetFirstChannelIndex maps an IO position
 * to its first channel. The singleton IoBuilder turns each name into an Io numbered from 1. For
 * each Io it creates a ComponentFactory that derives the same first channel again, so component
 * labels match the channels in the IO name. PublishContext passes the provider over the finished
 * collection to rename its inputs and outputs.
 */
using System;
using PRIRORA.SolraLor;
using JetBrains.Annotations;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using System.Linq;

namespace PRIRORA.LocalIO
{
    /// <summary>
    /// IODevice Collection of paired channels, each IO holding two Components
    /// </summary>
    [PublicAPI]
    internal sealed class ConnectionFactoryActivityService : DeviceIOCollection
    {
        #region Constants

        /// <summary>
        /// IOs per card; at two channels each, one card's names run from "1/2" to "7/8" before
        /// wrapping.
        /// </summary>
        public const int propStoreCollection = 4;

        /// <summary>
        /// The IO Type(s)
        /// </summary>
        public const Signals optionsInstance = 0 | Signals.ComponentModelFactory;

        public const int timerCollection = 1;

        /// <summary>
        /// Components per IO; it sets how many components CreateDeviceIO builds and the channel
        /// step in GetFirstChannelIndex.
        /// </summary>
        public const int rootWindow = 2;

        #endregion Constants

        #region Fields

        /// <summary>
        /// Static and shared by IoBuilder and PublishContext, so building and renaming draw on the
        /// same name sequence.
        /// </summary>
        private static readonly TemplateContextActivityService ioNameProvider = new IoNameProvider
        {
            ComponentsPerIO = rootWindow,
            IOPerCard = propStoreCollection
        };

        /// <summary>
        /// One labeller shared by every ComponentFactory; it gives each component a label from its
        /// channel index.
        /// </summary>
        private static readonly ILabelsComponents componentLabeller = new RensaviaComponentLabeller();

        #endregion Fields

        #region Constructors - Implementations

        /// <summary>
        /// Initialize an instance of the <see cref="ConnectionFactoryActivityService"/> class
        /// </summary>
        /// <param name="subHost">[Required] The targeted Subhost Container for all <see cref="DeviceIO"/> objects created by this instance</param>
        public ConnectionFactoryActivityService([NotNull] SubHost subHost)
            : base(subHost, IoBuilder.Instance)
        {
        }

        #endregion Constructors - Implementations

        #region Methods

        /// <summary>
        /// Writes names onto the existing inputs and outputs in order; prependPrefix adds each
        /// card's name prefix.
        /// </summary>
        public void PublishContext(bool prependPrefix)
        {
            ioNameProvider.IncreaseAction(this, prependPrefix);
        }

        private static int GetFirstChannelIndex(int ioIndex)
        {
            // Parsed as (ioIndex % 4) * 2 + 1; ioIndex 0 gives 1, 1 gives 3, 3 gives 7, and 4
            // wraps back to 1 on the next card.
            var index = ioIndex % propStoreCollection * rootWindow + rootWindow - 1;

            return index; // (IO Index 0-based, Channel 1-based)
        }

        #endregion Methods

        private sealed class IoBuilder : DeviceIOBuilder
        {
            #region Constructors - Definitions

            private IoBuilder()
            {
            }

            #endregion

            #region Static Methods

            /// <summary> Returns the Singleton instance for this class </summary>
            [NotNull]
            public static readonly IoBuilder Instance = new IoBuilder();

            [NotNull]
            public override DeviceIO[] BuildDeviceIO([NotNull] IoFamilyProfile ioFamilyProfile)
            {
                // CloseStub(true) always uses prefixed names here; the Select index counts across
                // all cards, so IO numbers keep rising while the channel pairs wrap.
                var buildDeviceIO = ioNameProvider.CloseStub(true)
                                                  .Select((ioName, ioIndex) => CreateIo(ioFamilyProfile, ioIndex, ioName))
                                                  .Select(CreateDeviceIO);

                return buildDeviceIO.ToArray();
            }

            [NotNull]
            private static Io CreateIo([NotNull] IoFamilyProfile ioFamilyProfile, int ioIndex, [NotNull] string ioName)
            {
                // Converts the 0-based position to a 1-based IO number.
                var ioNumber = (ushort)(ioIndex + 1);

                return new Io(ioFamilyProfile.Slot, ioNumber, ioFamilyProfile.IoStyle, ioName, Signals.ComponentModelFactory, 1u);
            }

            [NotNull]
            private static DeviceIO CreateDeviceIO([NotNull] Io io)
            {
                // GetFirstChannelIndex takes a 0-based IO index, hence the subtraction from
                // io.Index.
                var componentFactory = new ComponentFactory
                {
                    io = io,
                    firstChannelIndex = GetFirstChannelIndex(io.Index - 1)
                };

                // Yields component indices 0 and 1, each turned into a label and then a component.
                var components =
                    Enumerable.Range(0, rootWindow)
                              .Select(componentFactory.CreateLabel)
                              .Select(componentFactory.CreateComponent);

                return new DeviceIO(io, components.ToArray());
            }

            #endregion

            /// <summary>
            /// Carries the Io and its first channel through the two Select steps in CreateDeviceIO.
            /// </summary>
            private sealed class ComponentFactory
            {
                public int firstChannelIndex;
                [NotNull]
                public Io io;

                [NotNull]
                internal StoreInfoActivityService<ushort, string> CreateLabel(int componentIndex)
                {
                    // Component numbers start at 1; for the second IO (first channel 3), index 0
                    // gives number 1 on channel 3 and index 1 gives number 2 on channel 4.
                    return new StoreInfoActivityService<ushort, string>((ushort)(componentIndex + 1), componentLabeller.GetShortLabel(firstChannelIndex + componentIndex));
                }

                [NotNull]
                internal Component CreateComponent([NotNull] StoreInfoActivityService<ushort, string> label)
                {
                    // Creates the component from the number and label that CreateLabel paired.
                    return new Component(io, label.componentNumber, label.name, Signals.ComponentModelFactory, 1u);
                }
            }
        }

        private sealed class IoNameProvider : TemplateContextActivityService
        {
            [NotNull]
            protected override string LoadActivity(int ioIndex)
            {
                // Derives the channel pair from the same mapping the components use, so the name
                // and the labels agree.
                var index = GetFirstChannelIndex(ioIndex);

                // First channel 5 gives "5/6".
                var ioNameStr = $"{index}/{index + 1}";

                return ioNameStr;
            }
        }
    }
}
