/*
 * Builds and names destination IOs that each carry two components, with four IOs per card. The
 * builder takes the prefixed names from the shared PairNamer and numbers the IOs from 1 across all
 * cards. It then gives each IO two components, labelled by the IO's card-local component pair.
 * NameIOs later renames the IOs through the same namer, with or without the prefix.
 */
namespace LocalIO {
    using System;
    using System.Linq;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    
    
    internal sealed class PairedIOCollection : DeviceIOCollection {
        
        public const Signals SignalType = Signals.DestinationIO;
        
        public const int CardIOCount = 4;
        
        public const int IOComponentCount = 2;
        
        public const int FirstNumber = 1;
        
        private static readonly IONamer ioNamer = new PairNamer {
                ComponentsPerIO = IOComponentCount,
                IOPerCard = CardIOCount,
        };
        
        private static readonly ILabelsComponents componentLabeller = new RensaviaComponentLabeller();
        
        public PairedIOCollection(SubHost subHost) : 
                base(subHost, Builder.Instance) {
        }
        
        public void NameIOs(bool usePrefix) {
            PairedIOCollection.ioNamer.NameIOs(this, usePrefix);
        }
        
        /// <summary>
        /// Maps an IO index to the first of its two card-local component numbers. For example,
        /// index 5 gives (5 % 4) * 2 + 1 = 3, so that IO covers components 3 and 4.
        /// </summary>
        private static int GetFirstComponentNumber(int index) {
            return (((index % CardIOCount) 
                        * IOComponentCount) 
                        + FirstNumber);
        }
        
        private sealed class Builder : DeviceIOBuilder {
            
            private Builder() {
            }
            
            public static readonly Builder Instance = new Builder();
            
            public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile) {
                // The names always carry the prefix here. Their count, number of prefixes times
                // four, sets how many IOs are built, and the index runs on across cards.
                return PairedIOCollection.ioNamer.GetIONames(true)
                    .Select((name, index) => CreateIo(ioFamilyProfile, index, name))
                    .Select(io => new DeviceIO(io, CreateComponents(io)))
                    .ToArray();
            }
            
            private static Io CreateIo(IoFamilyProfile profile, int index, string name) {
                ushort number = ((ushort)((index + FirstNumber)));
                return new Io(profile.Slot, number, profile.IoStyle, name, SignalType, ((uint)(FirstNumber)));
            }
            
            private static Component[] CreateComponents(Io io) {
                // io.Index minus FirstNumber is used as the zero-based index. For example, for 6
                // the value is (6 % 4) * 2 + 1 = 5, so the labels come from 5 and 6, while the
                // component numbers stay 1 and 2.
                int firstComponent = GetFirstComponentNumber(io.Index - FirstNumber);
                return Enumerable.Range(0, IOComponentCount)
                    .Select(offset => new {
                        componentNumber = ((ushort)((offset + FirstNumber))),
                        name = PairedIOCollection.componentLabeller.GetShortLabel((firstComponent + offset)),
                    })
                    .Select(item => new Component(io, item.componentNumber, item.name, SignalType, ((uint)(FirstNumber))))
                    .ToArray();
            }
        }
        
        private sealed class PairNamer : IONamer {
            
            public PairNamer() {
            }
            
            protected override string GetIOName(int index) {
                int firstComponent = GetFirstComponentNumber(index);
                // The name is the component pair. For example, index 2 gives "5/6".
                return string.Format("{0}/{1}", firstComponent, (firstComponent + FirstNumber));
            }
        }
    }
}
