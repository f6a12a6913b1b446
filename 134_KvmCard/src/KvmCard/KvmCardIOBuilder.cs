/*
 * Describes the KVM card's GPIO as one device I/O per profile: a parent Io numbered 1 with twelve
 * GPIO components numbered 1 to 12 beneath it, the same for input and output profiles.
 */
using System;
using System.Globalization;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace KvmCard
{
    internal class KvmCardIOBuilder : DeviceIOBuilder
    {
        public const int ComponentMaxValue = int.MaxValue;

        public KvmCardIOBuilder()
        { }

        /// <summary>
        /// ParentIo is set on the factory before BuildComponents runs, because each component takes
        /// it as its parent.
        /// </summary>
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            ComponentFactory            componentFactory = new ComponentFactory();
            int                         gpioCount = GetGpioCount(ioFamilyProfile);
            componentFactory.ParentIo = new Io(ioFamilyProfile.Slot, (ushort)1, ioFamilyProfile.IoStyle, "1", Signals.Gpio, int.MaxValue);
            Component[]                 components = BuildComponents(gpioCount, componentFactory);

            return new DeviceIO[] { new DeviceIO(componentFactory.ParentIo, components) };
        }



        /// <summary>
        /// Only the input and output styles are supported. Any other style throws, so no DeviceIO is built
        /// for it.
        /// </summary>
        private static int GetGpioCount(IoFamilyProfile profile) =>
            profile.IoStyle switch 
            { 
                PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Input
                    => 12,

                PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Output
                    => 12,

                _   => throw new InvalidOperationException("Invalid I/O style"),
            };


                
        /// <summary>
        /// ToArray forces the lazy Select here, so every component is created with the ParentIo
        /// current at this call. For a count of 12, the ids and names are 1 through 12.
        /// </summary>
        private static Component[] BuildComponents( int count,   
                                                    ComponentFactory componentFactory)
        {
            return Enumerable.Range(1, count).
                Select(t => componentFactory.CreateComponent(t)).
                ToArray();                
        }


        /// <summary>
        /// ParentIo is a plain field and must be assigned before CreateComponent, or the new
        /// components have no parent Io to take.
        /// </summary>
        private sealed class ComponentFactory
        {
            public Io ParentIo;

            public ComponentFactory()
            { }

            public Component CreateComponent(int id)
            {
                return new Component(ParentIo, (ushort)id, id.ToString(CultureInfo.InvariantCulture), Signals.Gpio, int.MaxValue);
            }
        }
    }
}
