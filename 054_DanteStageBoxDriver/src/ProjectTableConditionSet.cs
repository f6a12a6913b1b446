/*
 * Builds the device IO for one IO family profile as numbered channels. Receive families get one
 * OptionsDesignerConditionSet per input, and transmit families get one StoreFactoryConditionSet
 * per output. A small nested helper holds the profile, so its two methods can be passed as
 * selectors. Each selector turns a channel number into a channel for the profile's slot.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using System.Linq;
    using PRIRORA.DanteStageBox;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.TempestDante.IODevice.Construction;

    internal sealed class ProjectTableConditionSet : DeviceIOBuilder
    {
        public ProjectTableConditionSet()
        {
        }

        /// <summary>
        /// Read on each build, so it must be set before BuildDeviceIO runs. A value of 0 gives an
        /// empty array.
        /// </summary>
        public ushort InputCount { get; set; }

        public ushort OutputCount { get; set; }

        public override PRIRORA.IODevice.DeviceIO[] BuildDeviceIO
            (IoFamilyProfile ioFamilyProfile)
        {
            // A new helper is made for each call, so separate builds never share a Profile.
            ProjectTableConditionSet.PaneServiceConditionSet channelFactory =
                new ProjectTableConditionSet.PaneServiceConditionSet();
            // Profile is set before the switch because the selectors read it. ToArray runs the
            // selectors at once, before the method returns.
            channelFactory.Profile = ioFamilyProfile;
            switch (channelFactory.Profile.IoStyle)
            {
                case RoutingAssignerArgs.IoStyle.Unspecified:
                    throw new System.ArgumentException();
                case RoutingAssignerArgs.IoStyle.Receive:
                    // Numbers start at 1, so an InputCount of 3 yields channels 1, 2 and 3. The
                    // ushort widens to int for Range.
                    return
                        System.Linq.Enumerable.Range(1, this.InputCount)
                            .Select<int, OptionsDesignerConditionSet>(channelFactory.PublishAssistant)
                            .ToArray<PRIRORA.IODevice.DeviceIO>();
                case RoutingAssignerArgs.IoStyle.Transmit:
                    // The transmit side uses the same numbering from 1, driven by OutputCount.
                    return
                        System.Linq.Enumerable.Range(1, this.OutputCount)
                            .Select<int, StoreFactoryConditionSet>(channelFactory.DeleteStore)
                            .ToArray<PRIRORA.IODevice.DeviceIO>();
                default:
                    // Reached only for IoStyle values outside the three named cases.
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        private sealed class PaneServiceConditionSet
        {
            public IoFamilyProfile Profile;

            public PaneServiceConditionSet()
            {
            }

            internal OptionsDesignerConditionSet PublishAssistant
                (int channelNumber)
            {
                return new OptionsDesignerConditionSet(this.Profile.Slot,
                    channelNumber);
            }

            internal StoreFactoryConditionSet DeleteStore(int channelNumber)
            {
                return new StoreFactoryConditionSet(this.Profile.Slot,
                    channelNumber);
            }
        }
    }
}
