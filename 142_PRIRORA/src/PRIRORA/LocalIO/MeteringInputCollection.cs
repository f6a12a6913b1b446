using PRIRORA.AudioEngineLib;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using Component = PRIRORA.SolraLor.Domains.Component;
using SolraLorSignals = PRIRORA.SolraLor.Signals;

namespace PRIRORA.LocalIO
{
    /// <summary>
    /// Container for holding system metering input.
    /// </summary>
    internal sealed class MeteringInputCollection : DeviceIOCollection
    {
        /// <summary>
        /// Signal used for system metering.
        /// </summary>
        public const SolraLorSignals Signal = SolraLorSignals.RensaviaEbu;

        /// <summary>
        /// Number of system metering IO.
        /// </summary>
        public const int InputsPerCard = 4;
      
        /// <summary>
        /// Category.
        /// </summary>
        public const int Category = 2;
       
        /// <summary>
        /// Component number for this container.
        /// </summary>
        public const int ComponentNumber = 1;

        /// <summary>
        /// Responsible for generating the IO names.
        /// </summary>
        private static readonly IONameGenerator NameGenerator = new InputNameGenerator
        {
            ComponentsPerIO = Category,
            IOPerCard = 4,
        };

        /// <summary>
        /// Responsible for generating the component labels.
        /// </summary>
        private static readonly ILabelsComponents Labeller = new RensaviaComponentLabeller(); 

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the  <see cref="MeteringInputCollection" /> class.
        /// </summary>
        /// <param name="host">Host for this DeviceIOCollection.</param>
        public MeteringInputCollection(SubHost host)
            : base(host, InputsBuilder.Instance)
        {
           
        }

        #endregion Constructors

        #region Methods

       

        /// <summary>
        /// Without the prefix, the "1/2" to "7/8" names repeat on every card.
        /// </summary>
        public void ApplyNames(bool withPrefix)
        {
            NameGenerator.ApplyNames(this, withPrefix);
        }

       

        /// <summary>
        /// Determines the ending ID to use based on the starting ID.
        /// </summary>
        private static int GetFirstComponentIndex(int index)
        {
            // With 4 inputs per card, index 6 gives kernel 2, which gives 2*2+2-1 = 5. The results
            // for one card are 1, 3, 5 and 7.
            var kernelNumber = index % InputsPerCard;
            // The value is always odd. It is the first number of the stereo pair the port carries,
            // and the port name and the component labels both depend on it.
            return kernelNumber * Category + Category - ComponentNumber;
        }

        #endregion Methods

        #region Nested Classes

        /// <summary>
        /// Builder class for rear system metering inputs.
        /// </summary>
        private sealed class InputsBuilder : DeviceIOBuilder
        {
            #region Fields

            /// <summary>
            /// The singleton instance of the <seealso cref="InputsBuilder" /> class.
            /// </summary>
            public static readonly InputsBuilder Instance = new InputsBuilder();

            #endregion Fields

            #region Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="InputsBuilder" /> class.
            /// </summary>
            private InputsBuilder()
            {
            }

            #endregion Constructors

            #region Methods

            /// <summary>
            /// Creates rear metering inputs.
            /// </summary>
            /// <param name="ioFamilyProfile">IO family profile of the card.</param>
            /// <returns>Array of inputs.</returns>
            public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
            {
                // Each card prefix gets 4 names, and their zero-based position across all cards
                // becomes the port index.
                var cards = NameGenerator.GenerateNames(true)
                   .Select((name, index) => new { name, index })
                   .Select(p => CreateIo(ioFamilyProfile, p.index, p.name))
                   .Select(CreateDeviceIO)
                   .ToArray();
                  
                return cards;
            }

            /// <summary>
            /// Generates IO port descriptors.
            /// </summary>
            /// <param name="profile">Parent IO family profile.</param>
            /// <param name="index">Index for name generation.</param>
            /// <param name="name">Prefix for name generation.</param>
            /// <returns>IO port descriptor.</returns>
            private static Io CreateIo(IoFamilyProfile profile, int index, string name)
            {
                // With ComponentNumber = 1 this makes the index one-based and continuous across
                // cards, so the first port of the second card is 5.
                var cardNumber = (ushort)(index + ComponentNumber);
               
                return new Io(profile.Slot, cardNumber, profile.IoStyle, name, Signal, ComponentNumber);
            }

            /// <summary>
            /// Create components for an IO.
            /// </summary>
            /// <param name="io">The IO needing components.</param>
            /// <returns>Array of components.</returns>
            private static Component[] CreateComponents(Io io)
            {
                // This undoes the one-based shift from CreateIo. GetFirstComponentIndex then
                // applies the per-card modulo, so port 6 maps to kernel 1.
                var portsPerCardZeroBasedIndex = io.Index - ComponentNumber;
                var componentZeroBasedIndex = GetFirstComponentIndex(portsPerCardZeroBasedIndex);

                // Category (2) components are created per port, numbered 1 and 2. For kernel 1
                // they take labels 3 and 4, which match the port name "3/4".
                var components = from number in Enumerable.Range(0, Category)
                                 select new { componentNumber = (ushort)(number + ComponentNumber), name = Labeller.GetShortLabel(componentZeroBasedIndex + number) }
                    into label
                                 select new Component(io, label.componentNumber, label.name, Signal, ComponentNumber);

                // The query is materialized here so that each DeviceIO holds a fixed array rather
                // than a deferred query.
                var componentArray = components.ToArray();

                return componentArray;
            }

            /// <summary>
            /// Creates all component for system metering port.
            /// </summary>
            /// <param name="owner">Owner io port.</param>
            /// <returns>Components for IO port.</returns>
            private static DeviceIO CreateDeviceIO(Io owner)
            {
                return new DeviceIO(owner, CreateComponents(owner));
            }
           
            #endregion Methods
        }

        /// <summary>
        /// The name is the odd start of the pair, then that number plus one.
        /// </summary>
        private sealed class InputNameGenerator : IONameGenerator
        {
            #region Methods

            [SuppressMessage("Microsoft.Security", "CA2119:SealMethodsThatSatisfyPrivateInterfaces", Justification = "Can only be private due to the design of the parent.")]
            protected override string GetName(int index)
            {
                var cardNumber = GetFirstComponentIndex(index);
                // This formats without a culture, unlike the invariant formatting in
                // MeteringDataCollection. For kernel 2 it gives "5/6".
                var number = string.Format("{0}/{1}", cardNumber, cardNumber + ComponentNumber);

                return number;
            }
           
            #endregion
        }

        #endregion
    }
}
