/*
 * Builds the GPI output device for a sync card. BuildDeviceIO makes one Io in the profile's slot,
 * numbered 1 and named "1". A private factory then creates one Component per index, each bound to
 * that Io. The count is 12 for both MADI128 and MADI256; any other I/O style throws before
 * anything is built. The Io and every component use Signals.Program and the 0x7FFFFFFF constant.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.SharedDelegates;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using System;
using System.Globalization;
using System.Linq;

namespace SyncCard
{
    internal struct XmlFileQueueBuilderType
    {
        public byte ByteNo { get; set; }
        public byte Mask { get; set; }
    }

    internal class QueueSettingsBuilderType : DeviceIOBuilder
    {
        #region Constants

        public const int outputHandleAndrootName = 0x7FFFFFFF;

        #endregion

        #region Constructors

        public QueueSettingsBuilderType()
        {
        }

        #endregion

        ///<summary>
        ///  Sync Card GPI Outputs
        /// </summary>
        /// <param name="ioFamilyProfile"> I/O family profile of the device </param>
        /// <returns> A sync card GPI device </returns>
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            var componentCount = GetComponentCount(ioFamilyProfile);
            var factory = new ComponentFactory();
            // Io must be set before the Select below runs, because CreateComponent reads this
            // field for every component.
            factory.Io = new Io(ioFamilyProfile.Slot, (ushort)1, ioFamilyProfile.IoStyle, "1", Signals.Program, outputHandleAndrootName);
            // Range(1, count) starts at 1, so for a MADI style the indices are 1 to 12, giving
            // components named "1" through "12".
            var components = Enumerable.Range(1, componentCount).Select(factory.CreateComponent).ToArray();
            return new[] { new DeviceIO(factory.Io, components) };
        }

        #region Private Methods

        private static int GetComponentCount(IoFamilyProfile ioFamilyProfile)
        {
            switch (ioFamilyProfile.IoStyle)
            {
                case IoStyle.MADI128:
                    return 12;

                case IoStyle.MADI256:
                    return 12;

                default:
                    throw new InvalidOperationException("Invalid I/O style");
            }
        }

        private sealed class ComponentFactory
        {
            #region Variables

            public Io Io;

            #endregion

            #region Methods

            public Component CreateComponent(int index)
            {
                // Index is formatted with the invariant culture, so names are plain digits
                // whatever the current locale.
                return new Component(Io, (ushort)index, index.ToString(CultureInfo.InvariantCulture), Signals.Program, outputHandleAndrootName);
            }

            #endregion
        }

        #endregion
    }
}
