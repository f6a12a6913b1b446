/*
 * Abstract bases that fill framework members with placeholders, so a derived class only implements
 * what it supports. The device-IO builder returns no devices, and Build on the parameter factory
 * throws. The host environment, the device-IO source and both factory lookups throw
 * NotSupportedException from every member.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;

namespace PRIRORA.IODevice
{
    internal abstract class EmptyDeviceIOBuilder : DeviceIOBuilder
    {
        protected EmptyDeviceIOBuilder()
        {
        }

        /// <summary>
        /// The method is sealed, so derived builders cannot add devices, and each call allocates a
        /// new zero-length array.
        /// </summary>
        public override sealed DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile) => new DeviceIO[0];
    }

    internal abstract class UnsupportedLocalHostEnvironment : ISpecifiesLocalHostEnvironment
    {
        protected UnsupportedLocalHostEnvironment()
        {
        }

        /// <summary>
        /// These are explicit implementations, so they throw only when reached through the
        /// interface, because the class has no public members of its own.
        /// </summary>
        HostID ISpecifiesLocalHostEnvironment.LocalHostId => throw new NotSupportedException();

        SampleRateStatus ISpecifiesLocalHostEnvironment.SampleRateStatus => throw new NotSupportedException();
    }

    internal abstract class UnsupportedDeviceIOSource : IHasDeviceIO
    {
        protected UnsupportedDeviceIOSource()
        {
        }

        /// <summary>
        /// The exception is raised when the property is read, not later during enumeration.
        /// </summary>
        public IEnumerable<DeviceIOCollection> DeviceIOCollections => throw new NotSupportedException();
    }

    internal abstract class UnsupportedParameterFactory : ParameterFactory
    {
        protected UnsupportedParameterFactory()
        {
        }

        protected override DeviceParameter Build(ParameterContext context, object[] behaviours) => throw new NotSupportedException();
    }

    internal abstract class UnsupportedParameterFactoryLookup : ParameterFactoryLookup
    {
        protected UnsupportedParameterFactoryLookup()
        {
        }

        internal override Type SaveStream => throw new NotSupportedException();

        /// <summary>
        /// It throws for every key, null included, without looking at the argument.
        /// </summary>
        internal override Type ChangeMemory(string key) => throw new NotSupportedException();
    }

    internal abstract class UnsupportedParameterFactoryLookup<TEnum> : ParameterFactoryLookup<TEnum> where TEnum : struct
    {
        protected UnsupportedParameterFactoryLookup()
        {
        }

        /// <summary>
        /// Derived generic lookups inherit a map that throws instead of an empty one, so they must
        /// override it before it can be used.
        /// </summary>
        protected internal override Dictionary<TEnum, Type> ParameterFactories => throw new NotSupportedException();
    }
}
