/*
 * Supplies the IDeviceLink members that subclasses of this abstract type do not: reading the
 * contract, the resolution data or the link settings through IDeviceLink throws
 * NotSupportedException. Subclasses implement only HasEverResolved.
 */
namespace TempestDante.IODevice.OfflineSetup.Implementation
{
    using System;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;

    /// <summary>
    ///   Provides final default implementations for some class members.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage ("Microsoft.Maintainability", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Class able to override lower level plugin implementations.")]
    internal abstract class DeviceLinkDefaults : IDeviceLink
    {
        protected DeviceLinkDefaults ()
        {
        }
        #region IDeviceLink interface implementation

        DeviceLinkingContract IDeviceLink.Contract
        {
            get
            {
                throw new NotSupportedException ();
            }
        }

        DeviceResolutionData IDeviceLink.ResolutionData
        {
            get
            {
                throw new NotSupportedException ();
            }
        }

        DeviceSettings IDeviceLink.LinkSettings
        {
            get
            {
                throw new NotSupportedException ();
            }
        }

        /// <summary>
        /// Each concrete subclass must provide this, since it is the one IDeviceLink member given
        /// no default.
        /// </summary>
        public abstract bool HasEverResolved { get; }

        #endregion
    }
}
