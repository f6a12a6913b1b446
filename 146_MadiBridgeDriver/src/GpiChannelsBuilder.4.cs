using System;
using PRIRORA.WelveZo.AudioFormat;
using PRIRORA.Diagnostics;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MadiBridge;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using System.Linq;

namespace MadiBridge.Driver
{
    /// <summary>
    /// Creates <see cref="GpiInput"/> and
    /// <see cref="GpiOutput"/> instances.
    /// </summary>
    /// <seealso cref="DeviceIOBuilder" />
    internal sealed class GpiChannelsBuilder : DeviceIOBuilder
    {
        /// <summary>
        /// Provides importable dependencies.
        /// </summary>
        private ResourceImporter resourceImporter;

        /// <summary>
        /// Initializes a new instance of the <see cref="GpiChannelsBuilder"/> class.
        /// </summary>
        /// <param name="resources">
        /// Provides importable dependencies.
        /// </param>
        public GpiChannelsBuilder(ResourceImporter resources)
        {
            resourceImporter = resources;
        }

        /// <summary>
        /// Builds the new <see cref="GpiInput"/> or <see cref="GpiOutput"/> instance.
        /// </summary>
        /// <exception cref="System.ArgumentException"></exception>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>
        /// <see cref="DeviceIOBuilder.BuildDeviceIO"/>
        public override DeviceIO[] BuildDeviceIO(PRIRORA.SolraLor.IoFamilyProfile ioFamilyProfile)
        {
            // Transmit families become GPI inputs and receive families GPI outputs, matching the
            // IoStyle each channel passes to its own domains builder.
            switch (ioFamilyProfile.IoStyle)
            {
                // A family with no direction cannot be mapped to either channel type.
                case IoStyle.None:
                    throw new ArgumentException();
                case IoStyle.Transmit:
                    // Instances are numbered 1 to 4, not 0 to 3, giving the four inputs per
                    // device.
                    return Enumerable.Range(1, 4)
                        .Select(x => new GpiInput(ioFamilyProfile.Slot, x, resourceImporter.ParameterRangeBuilder))
                        .ToArray<DeviceIO>();
                // Same 1 to 4 numbering for the four outputs.
                case IoStyle.Receive:
                    return Enumerable.Range(1, 4)
                        .Select(x => new GpiOutput(ioFamilyProfile.Slot, x, resourceImporter.ParameterRangeBuilder))
                        .ToArray<DeviceIO>();
                // Any IoStyle value added later is rejected rather than silently ignored.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <see cref="DeviceIOBuilder.Dispose(bool)" />
        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                if (canDisposeManagedResources)
                {
                    // Only the reference is dropped; the importer is not owned here, so it is not
                    // disposed.
                    resourceImporter = null;
                }
            }
            finally
            {
                base.Dispose(canDisposeManagedResources);
            }
        }
    }
}
