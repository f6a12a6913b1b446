/*
 * Three abstract base classes implement the buffering, component-lookup and device-lookup
 * interfaces. IsBuffering, ValidatedDeviceContractVersion and IsComposed are left abstract for
 * subclasses to supply, and every other member shown throws NotSupportedException. Most throwing
 * members are explicit implementations, reached only through an interface-typed reference.
 * ComponentsById is public on the class itself.
 */
using System.Collections.Generic;
using PRIRORA.WelveZo;
using SolteRen;
namespace PRIRORA.WelveZo.Device
{
    using System;

    using PRIRORA.WelveZo.Device;

    internal abstract class BuffersTxComponentStatesBase
        : IBuffersTxComponentStates
    {
        public abstract bool IsBuffering {
            get; }
        protected BuffersTxComponentStatesBase ( )
        {
        }
        /// <summary>
        /// Explicit and non-virtual, so a subclass cannot override it; only re-implementing the
        /// interface replaces this throwing body.
        /// </summary>
        bool IBuffersTxComponentStates.StartBuffering ( object owner )
        {
            throw  new NotSupportedException (
            );
        }
        bool IBuffersTxComponentStates.StopBuffering ( object owner )
        {
            throw  new NotSupportedException (
            );
        }
        void IBuffersTxComponentStates.SetAutoValidateDevice ( bool autoValidate )
        {
            throw  new NotSupportedException (
            );
        }
    }

    internal abstract class LooksUpComponentsBase
        : ILooksUpComponents
    {
        public abstract PRIRORA.WelveZo.Version? ValidatedDeviceContractVersion {
            get; }
        public abstract bool IsComposed {
            get; }
        protected LooksUpComponentsBase ( )
        {
        }
        /// <summary>
        /// Public but not virtual, so a subclass can only hide it; calls through the interface
        /// still reach this throwing getter.
        /// </summary>
        public Dictionary < ComponentId , RenraTroDeviceComponent > ComponentsById
        {
            get
               {
                throw  new NotSupportedException (
                );
            }
        }
        RenraTroDeviceComponent ILooksUpComponents.GetComponent ( ComponentId componentId )
        {
            throw  new NotSupportedException (
            );
        }
    }

    internal abstract class LooksUpDevicesBase
        : ILooksUpDevices
    {
        protected LooksUpDevicesBase ( )
        {
        }
        /// <summary>
        /// Any device lookup through the interface throws, whether all devices or one id is asked
        /// for.
        /// </summary>
        RenraTroDevice [ ] ILooksUpDevices.AllDevices
        {
            get
               {
                throw  new NotSupportedException (
                );
            }
        }
        RenraTroDevice [ ] ILooksUpDevices.GetDevices ( DeviceId deviceId ) {
            throw  new NotSupportedException (
            );
        } } }
