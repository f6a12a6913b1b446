using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.LocalIO
{
    /// <summary>
    /// Encapsulates generating DeviceIOs for a card.
    /// </summary>
    internal abstract class IONameGenerator
    {
        #region Properties

        /// <summary>
        /// Gets or sets the number of IO ports on the card.
        /// </summary>
        public int IOPerCard { get; set; }

        /// <summary>
        /// Gets or sets the number of components to create per IO.
        /// </summary>
        public int ComponentsPerIO { get; set; }

        #endregion Properties

        #region Methods

        /// <summary>
        /// The name list is materialized once, so both groups zip against the same fixed sequence.
        /// </summary>
        public void ApplyNames(DeviceIOCollection collection, bool withPrefix)
        {
            var names = GenerateNames(withPrefix).ToArray();


            // Inputs and outputs are zipped separately, and each group starts again from the first
            // name. An input and an output at the same position therefore get the same name.
            IEnumerable<DeviceIO>[] groups =
            {
                collection.Inputs,
                collection.Outputs
            };

            // Zip stops at the shorter sequence. Ports beyond the generated names keep their old
            // names, and extra names are ignored.
            var pairs = groups.Select(group => group.Select(deviceIO => deviceIO.NetIO))
                .SelectMany(ios => ios.Zip(names, (io, name) => new { io, name }));

            foreach (var pair in pairs)
            {
                pair.io.Name = pair.name;
            }
        }

        /// <summary>
        /// The sequence is lazy and is generated again on each enumeration. Its length is the
        /// number of card prefixes times IOPerCard.
        /// </summary>
        public IEnumerable<string> GenerateNames(bool withPrefix)
        {
            // Each prefix covers its own index block. With IOPerCard = 4, card 1 passes indices 4
            // to 7 to GetName.
            var deviceIndices = PRIRORA.LocalIO.Constants.IOCardNamePrefixes
                .SelectMany((prefix, cardIndex) => Enumerable.Range(cardIndex * this.IOPerCard, this.IOPerCard)
                    .Select(this.GetName)
                    .Select(name => withPrefix ? prefix + name : name));
            return deviceIndices;
        }

        /// <summary>
        /// The index received here is global across cards, so implementations have to apply their
        /// own per-card modulo.
        /// </summary>
        protected abstract string GetName(int index);

        #endregion Methods
    }
}
