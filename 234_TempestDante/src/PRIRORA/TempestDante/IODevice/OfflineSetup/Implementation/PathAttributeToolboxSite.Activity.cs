/*
 * Abstract base implementing IDeviceLink whose contract, resolution data and link settings are
 * explicit interface members. Each of these throws NotSupportedException when read through an
 * IDeviceLink reference. Whether the link has ever resolved is the one member derived classes must
 * supply.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;

using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation
{
    [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "This is a stub class: the implementation is meaningless.")]
    internal abstract class PathAttributeToolboxSite : IDeviceLink
    {
        protected PathAttributeToolboxSite()
        {
        }

        #region stubs

        #region properties

        DeviceLinkingContract IDeviceLink.Contract
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        DeviceResolutionData IDeviceLink.ResolutionData
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        DeviceSettings IDeviceLink.LinkSettings
        {
            get
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The only IDeviceLink member here that does not throw; its value comes entirely from the
        /// derived class.
        /// </summary>
        public abstract bool HasEverResolved { get; }
        #endregion
        #endregion
    }
}
