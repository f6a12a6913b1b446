using System;
using System.Collections.Generic;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;

namespace Blacklight
{
    /// <summary>
    /// Base class that flags unsupported members of <see cref="ISpecifiesConfiguredDeviceTypes"/>.
    /// </summary>
    internal abstract class TemplateInvoker : ISpecifiesConfiguredDeviceTypes
    {
        /// <summary>
        /// Raised when the device types by port number change.
        /// </summary>
        public abstract event EventHandler DeviceTypesByPortNumberChanged;

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateInvoker"/> class.
        /// </summary>
        protected TemplateInvoker()
        {
        }

        /// <inheritdoc/>
        Dictionary<uint, BlacklightDeviceType> ISpecifiesConfiguredDeviceTypes.DeviceTypeByPortNumber
        {
            get
            {
                // Derived classes must override this member; the base implementation always
                // throws.
                throw new NotSupportedException();
            }
        }
    }
}
