/*
 * Base class for objects that may own a ConMonDevice, which can be null. It gives helpers that act
 * on that device only when it exists: copying online flags, applying a device ID, and reading a
 * value through a selector. Subclasses report whether the device speaks the ConMon protocol and
 * supply the configuration and rebuild operations.
 */
using JetBrains.Annotations;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.UtilsLib;
using System;
using SolteRen;

namespace PRIRORA.TempestDante.IODevice
{
    public abstract class ConMonDeviceHost : DisposableObject
    {
        #region Public Properties

        [CanBeNull]
        public abstract ConMonDevice ConMonDevice { get; }

        public abstract bool DeviceImplementsConMonProtocol { get; }

        #endregion

        #region Package Methods

        /// <summary>
        /// Abstract; subclasses report through the return value whether the gateway and client
        /// change was applied.
        /// </summary>
        internal abstract bool ChangeConfigAndAddCommand([NotNull] ConMonMessagingGateway gateway, Client client);
        /// <summary>
        /// Does nothing when there is no ConMonDevice. Otherwise it sets IsOnlineAmbiguous before
        /// IsOnline.
        /// </summary>
        internal virtual void ChangeMemoryAndAddCommand(bool isOnline, bool isOnlineAmbiguous)
        {
            ConMonDevice device = ConMonDevice;
            if (device != null)
            {
                device.IsOnlineAmbiguous = isOnlineAmbiguous;
                device.IsOnline = isOnline;
            }
        }
        internal abstract void RebuildDeviceAndAddCommand();

        #endregion

        #region Public Methods

        /// <summary>
        /// Applies the given DeviceId to the device's ConMonDevice object.
        /// </summary>
        public virtual void ApplyDeviceId(ConMonMessagingGateway conMonMessagingGateway, DeviceId danteDeviceId)
        {
            PriroraAssert.Assert(conMonMessagingGateway != null);
            PriroraAssert.Assert(danteDeviceId != null);

            // Devices that do not implement ConMon ignore the ID; the gateway is only asserted
            // here and reaches no other code in this method.
            if (!DeviceImplementsConMonProtocol)
            {
                return;
            }

            ConMonDevice?.ApplyDeviceId(danteDeviceId);
        }

        #endregion

        #region Protected Methods

        protected ConMonDeviceHost() { }

        #endregion

        #region Private Methods

        /// <summary>
        /// Returns default(T) when there is no device, for example null for reference types or 0
        /// for int, so callers cannot tell that apart from a selector that returned the same value.
        /// </summary>
        internal T ExtractMenuAndAddCommand<T>([NotNull] Func<ConMonDevice, T> selector)
        {
            PriroraAssert.Assert(selector != null);

            ConMonDevice device = ConMonDevice;
            if (device == null)
            {
                return default(T);
            }
            return selector(device);
        }

        #endregion
    }
}
