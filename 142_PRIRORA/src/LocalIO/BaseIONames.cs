/*
 * Names a device's network I/O: a subclass maps a global index to a name, GetNames runs that over
 * each card prefix's index range, and ApplyNames writes the result onto inputs, then outputs.
 */
using PRIRORA.IODevice;
using PRIRORA.LocalIO;

using System.Collections.Generic;

using System.Linq;

namespace LocalIO {
    internal abstract class BaseIONames {
        private int ioPerCard;
        private int componentsPerIO;

        protected BaseIONames() { }

        public int IOPerCard {
            get { return ioPerCard; }
            set { ioPerCard = value; }
        }

        public int ComponentsPerIO {
            get { return componentsPerIO; }
            set { componentsPerIO = value; }
        }

        public void ApplyNames(DeviceIOCollection deviceIOs, bool withPrefix) {
            var names = GetNames(withPrefix).ToArray();

            var deviceIOLists = new IEnumerable<DeviceIO>[]
			     {
			         deviceIOs.Inputs,
			         deviceIOs.Outputs
			     };

            // Inputs and outputs are each zipped from the first name, so both get the same names;
            // Zip stops at the shorter sequence.
            var netIoList = deviceIOLists.Select(list => list.Select(deviceIO => deviceIO.NetIO)).SelectMany(
                netIos => netIos.Zip(names, (io, name) => new {io, name}));

            foreach (var io in netIoList)
                io.io.Name = io.name;
        }

        public IEnumerable<string> GetNames(bool withPrefix) {
            // With IOPerCard 16 and prefixes "A " and "B ", indices 0–15 take "A " and 16–31 take
            // "B ".
            var names = Constants.IOCardNamePrefixes.SelectMany(
                (prefix, cardIdx) => Enumerable.Range(cardIdx * IOPerCard, IOPerCard).Select(GetName).Select(
                    name => withPrefix ? prefix + name : name));

            return names;
        }

        protected abstract string GetName(int index);
    }
}
