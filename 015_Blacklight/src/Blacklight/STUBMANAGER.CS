namespace Blacklight
{
#region USING_DIRECTIVES

using System.Collections.Generic;

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Blacklight;

#endregion

    /// <summary>
    ///     Base implementation of <see cref="ISpecifiesConfiguredDeviceTypes" /> that does not support device types by port number.
    /// </summary>
    internal abstract class StubManager : ISpecifiesConfiguredDeviceTypes
    {
        #region PROTECTED CONSTRUCTORS

        /// <summary>
        /// Initializes a new instance of the <see cref="StubManager"/> class.
        /// </summary>
        protected StubManager()
        {
        }

        #endregion

        #region EXPLICIT INTERFACE METHODS

        Dictionary<uint, BlacklightDeviceType> ISpecifiesConfiguredDeviceTypes.DeviceTypeByPortNumber
        {
            get
            {
                throw new System.NotSupportedException();
            }
        }

        #endregion
    }
}
