/*
 * Assigns names to the network IOs of a DeviceIOCollection. GetIONames builds the full name list
 * card by card: for each prefix in Constants.IOCardNamePrefixes it takes IOPerCard consecutive
 * global indices, maps each one through the subclass's GetIOName, and can put the card prefix in
 * front. NameIOs then pairs that list with the collection's inputs and with its outputs. IOPerCard
 * must be set before either method is called, because it sizes every card's range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.LocalIO;
#pragma warning disable 1591

namespace LocalIO
{
    // This class is responsible for naming the IOs for classes that inherit from DeviceIOCollection
    internal abstract class IONamer
    {
        private int ioPerCard;

        private int componentsPerIO;
        public int IOPerCard
        {
            get { return this.ioPerCard; }
            set { this.ioPerCard = value; }
        }

        public int ComponentsPerIO
        {
            get { return this.componentsPerIO; }
            set { this.componentsPerIO = value; }
        }

        protected abstract string GetIOName(int index);

        public void NameIOs(DeviceIOCollection collection, bool usePrefix)
        {
            // The names are put into an array so the sequence is built once and can be reused for
            // both inputs and outputs.
            string[] names = this.GetIONames(usePrefix).ToArray();

            // Inputs and outputs are zipped separately, each from the first name, so input i and
            // output i get the same name. Zip stops at the shorter sequence, so IOs beyond the
            // name count keep their names.
            var namedIOs = new[]
                                     {
                                         collection.Inputs.Select(deviceIO => deviceIO.NetIO), collection.Outputs.Select(deviceIO => deviceIO.NetIO)
                                     }.SelectMany(ios => ios
                                    .Zip(names, (io, name) => new
                                    {
                                        io,
                                        name
                                    }));

            foreach (var io in namedIOs)
            {
                io.io.Name = io.name;
            }
        }

        public IEnumerable<string> GetIONames(bool usePrefix)
        {
            // The card index sets where each card's range starts. For example, with IOPerCard 4,
            // the second prefix (cardIndex 1) covers global indices 4 to 7.
            return Constants.IOCardNamePrefixes.SelectMany(
                (prefix, cardIndex) =>
                Enumerable.Range(cardIndex*this.IOPerCard, this.IOPerCard)
                          .Select(GetIOName)
                          .Select(
                              name => usePrefix ? prefix + name : name));
        }
    }
}
