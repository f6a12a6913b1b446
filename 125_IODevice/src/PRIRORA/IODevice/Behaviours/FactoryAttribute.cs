using System;

namespace PRIRORA.IODevice.Behaviours
{
    /// <summary>
    /// Specifies the factory to use to create objects such as <see cref="IODevice.Calibrator"/>s",
    /// <see cref="IODevice.FrameRateControl"/>s", <see cref="IODevice.HardwareGainControl"/>s",
    /// <see cref="IODevice.Meter"/>s" and <see cref="IODevice.PortStructureStatusControl"/>...
    /// </summary>
    /// <remarks>
    /// This attribute must be added to any concrete IHostsDevices implementer to guarantee compatibilty with Host Connect.
    /// 
    /// Older drivers are badly made because this attribute is missing.  The system tolerates such devices.  However,
    /// drivers with this attribute may be not be compatible with those.
    /// </remarks>
    [AttributeUsage( AttributeTargets.All )]
    public class FactoryAttribute : Attribute
    {
        // The type of factory to use.
        private readonly Type m_factoryType;

        /// <summary>
        /// Create a new instance of this attribute indicating the factory to use
        /// </summary>
        /// <param name="factoryType">The factory to use.  This should be a static class or singleton.</param>
        public FactoryAttribute( Type factoryType )
        {
            // The type is stored without checking that it is non-null or actually a factory;
            // consumers must validate it before use.
            m_factoryType = factoryType;
        }

        /// <summary>
        /// Gets the type of factory for this device driver
        /// </summary>
        public Type FactoryType
        {
            get
            {
                // Returns the type as supplied to the constructor, so a null argument surfaces
                // here as null.
                return m_factoryType;
            }
        }
    }
}
