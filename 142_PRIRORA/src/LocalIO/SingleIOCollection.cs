/*
 * Builds and names destination IOs with one component each, sixteen IOs per card. The builder
 * takes the prefixed names from the shared NumberNamer and numbers the IOs from 1 across all
 * cards. It gives every IO a single component numbered 1 and labelled "1". NameIOs renames the IOs
 * through the same namer, so each name is the IO's card-local number from 1 to 16, with the prefix
 * optional.
 */
namespace LocalIO {
    using System.Linq;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    
    
    internal sealed class SingleIOCollection : DeviceIOCollection {
        
        public const Signals SignalType = Signals.DestinationIO;
        
        public const int CardIOCount = 16;
        
        public const int IOComponentCount = 1;
        
        public const int FirstNumber = 1;
        
        /// <summary>
        /// FirstNumber is 1, so ComponentsPerIO gets the value 1, the same as the one component per
        /// IO.
        /// </summary>
        private static readonly IONamer ioNamer = new NumberNamer {
                ComponentsPerIO = FirstNumber,
                IOPerCard = CardIOCount,
        };
        
        public SingleIOCollection(SubHost subHost) : 
                base(subHost, Builder.Instance) {
        }
        
        public void NameIOs(bool usePrefix) {
            SingleIOCollection.ioNamer.NameIOs(this, usePrefix);
        }
        
        private sealed class Builder : DeviceIOBuilder {
            
            private Builder() {
            }
            
            public static readonly Builder Instance = new Builder();
            
            public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile) {
                // The number of names, prefixes times sixteen, sets how many IOs are built. Each
                // IO gets the number index + 1, counting across all cards.
                return SingleIOCollection.ioNamer.GetIONames(true)
                    .Select((name, index) => CreateIo(ioFamilyProfile, index, name))
                    .Select(io => new DeviceIO(io, new Component[] {
                                CreateComponent(io)}))
                    .ToArray();
            }
            
            private static Io CreateIo(IoFamilyProfile profile, int index, string name) {
                ushort number = ((ushort)((index + FirstNumber)));
                return new Io(profile.Slot, number, profile.IoStyle, name, SignalType, ((uint)(FirstNumber)));
            }
            
            private static Component CreateComponent(Io io) {
                // The component number is IOComponentCount cast to ushort, so it is always 1.
                return new Component(io, ((ushort)(IOComponentCount)), "1", SignalType, ((uint)(FirstNumber)));
            }
        }
        
        private sealed class NumberNamer : IONamer {
            
            public NumberNamer() {
            }
            
            protected override string GetIOName(int index) {
                System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;
                // The number restarts on each card. For example, global index 17 gives 17 % 16 + 1
                // = 2. Invariant culture keeps the digits the same on every system locale.
                return ((index % this.IOPerCard) + 1).ToString(culture);
            }
        }
    }
}
