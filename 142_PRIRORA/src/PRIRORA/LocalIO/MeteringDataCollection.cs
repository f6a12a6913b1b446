using PRIRORA.AudioEngineLib;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.LocalIO
{
    /// <summary>
    /// Container holding system metering data.
    /// </summary>
    internal sealed class MeteringDataCollection : DeviceIOCollection
    {
        /// <summary>
        /// Signal used for system metering data.
        /// </summary>
        public const Signals Signal = Signals.RensaviaEbu;

        /// <summary>
        /// Number of system metering inputs per card.
        /// </summary>
        public const int InputsPerCard = 16;
       
        /// <summary>
        /// Category.
        /// </summary>
        public const int Category = 1;
     
        /// <summary>
        /// Component number.
        /// </summary>
        public const int ComponentNumber = 1;

        /// <summary>
        /// Responsible for generating the IO names.
        /// </summary>
        private static readonly IONameGenerator NameGenerator = new InputNameGenerator
        {
            ComponentsPerIO = ComponentNumber,
            IOPerCard = InputsPerCard,
        };

        #region Constructors

        /// <summary>
        /// The host and the shared builder define the ports, so every instance gets the same port
        /// layout: 16 inputs for each card prefix, each with one component.
        /// </summary>
        public MeteringDataCollection(SubHost host)
             : base(host, InputsBuilder.Instance)
        {
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Passing false strips the card prefix, so ports on different cards end up with the same
        /// name (for example "1" on every card).
        /// </summary>
        public void ApplyNames(bool withPrefix)
        {
            NameGenerator.ApplyNames(this, withPrefix);
        }

        #endregion

        #region Nested Classes

        private sealed class InputsBuilder : DeviceIOBuilder
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="InputsBuilder" /> class.
            /// </summary>
            private InputsBuilder()
            {
            }

            /// <summary>
            /// The singleton instance of the <seealso cref="InputsBuilder" /> class.
            /// </summary>
            public static readonly MeteringDataCollection.InputsBuilder Instance = new InputsBuilder();

            public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
            {
                // Names come back card by card in order, and their position is the running index
                // across all cards.
                return NameGenerator.GenerateNames(true)
                    .Select((name, index) => new { name, index })
                    .Select(p => CreateIo(ioFamilyProfile, p.index, p.name))
                    .Select(p => CreateDeviceIO(p))
                    .ToArray();
            }

            /// <summary>
            /// Generates system metering port IO descriptors.
            /// </summary>
            /// <param name="profile">Parent IO family profile.</param>
            /// <param name="index">Index to generate names for.</param>
            /// <param name="name">Prefix for names.</param>
            private static Io CreateIo(IoFamilyProfile profile, int index, string name)
            {
                // The number keeps counting across cards instead of restarting at 1. With 16
                // inputs per card, the first input of the second card gets 17.
                var cardNumber = (ushort)(index + 1);
                
                return new Io(profile.Slot, cardNumber, profile.IoStyle, name, Signal, Category);
            }
            
            private static Component CreateComponent(Io io)
            {
                // A DeviceIO always has exactly one component, numbered 1 and labelled "1".
                const ushort CardNumber = ComponentNumber;

                return new Component(io, CardNumber, "1", Signal, Category);
            }

            /// <summary>
            /// Creates forms for system metering port.
            /// </summary>
            /// <param name="owner">Owner io port.</param>
            /// <returns>Forms for system metering port.</returns>
            private static DeviceIO CreateDeviceIO(Io owner)
            {
                Io io = owner;
                // The component is built from the same Io that it is then paired with in the
                // DeviceIO.
                Component[] components = { CreateComponent(owner)};

                return new DeviceIO(io, components);
            }
        }

        private sealed class InputNameGenerator : IONameGenerator
        {
            #region Methods

            /// <summary>
            /// This is only a suppression attribute and does not change behaviour.
            /// </summary>
            [SuppressMessage("Microsoft.Security", "CA2119:SealMethodsThatSatisfyPrivateInterfaces", Justification = "Can only be private due to the design of the parent.")]
            protected override string GetName(int index)
            {
                // The index runs across all cards, so the modulo restarts numbering on each card:
                // index 17 gives "2".
                var  kernelNumber = index % IOPerCard;
                return (kernelNumber + ComponentNumber).ToString(CultureInfo.InvariantCulture);
            }
           
            #endregion
        }

        #endregion
    }
}
