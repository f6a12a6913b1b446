/*
 * Builds IO names card by card from a bare name the subclass gives for each global IO index, and
 * writes them onto a device IO collection's inputs and outputs. IOPerCard has to be set before
 * CheckPath or CopyResource is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.LocalIO;

namespace LocalIO
{
    internal abstract class LineAttributeMemoryResolver
    {
        private int ioPerCard;
        private int componentsPerIO;

        /// <summary>
        /// Bare name for a global IO index, counted from zero across all cards.
        /// </summary>
        protected abstract string LoadEditor(int index);

        protected LineAttributeMemoryResolver()
        {
        }

        public int IOPerCard
        {
            get { return ioPerCard; }
            set { ioPerCard = value; }
        }

        public int ComponentsPerIO
        {
            get { return componentsPerIO; }
            set { componentsPerIO = value; }
        }

        public void CopyResource(DeviceIOCollection collection, bool withPrefix)
        {
            // The names are zipped twice, each time from the first name, so input n and output n
            // get the same name, and each side stops at its shorter sequence.
            var names = CheckPath(withPrefix).ToArray();
            var queue =
                    new IEnumerable<DeviceIO>[] { collection.Inputs, collection.Outputs }
                            .Select(deviceIos => deviceIos.Select(deviceIo => deviceIo.NetIO))
                            .SelectMany(ios => ios.Zip(names, (io, name) => new { io, name }));
            foreach (var i in queue)
            {
                i.io.Name = i.name;
            }
        }

        public IEnumerable<string> CheckPath(bool withPrefix)
        {
            // The card number is the prefix's position: with IOPerCard 4, card 1 covers indices 4
            // to 7, so the indices run on without gaps across cards.
            return Constants.IOCardNamePrefixes.SelectMany(
                    (prefix, card) => Enumerable.Range(card * IOPerCard, IOPerCard)
                                                .Select(LoadEditor)
                                                .Select(name =>
                                                        {
                                                            if (!withPrefix)
                                                            {
                                                                return name;
                                                            }

                                                            return prefix + name;
                                                        }));
        }
    }
}
