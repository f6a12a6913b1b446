/*
 * Generates IO names card by card and writes them onto a device IO collection. For each card name
 * prefix, IOPerCard consecutive indices starting at cardIndex*IOPerCard go through the subclass's
 * GetLabel and are prefixed if asked. ApplyNames builds that sequence once and assigns it from its
 * start to the inputs, then again to the outputs.
 */
using System.Collections.Generic;
using System.Linq;

using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.LocalIO
{
    internal abstract class MethodListConditionInfo
    {
        /// <summary>
        /// Set through object initializers. GetNames reads IOPerCard only when its result is
        /// enumerated.
        /// </summary>
        private int ioPerCard, componentsPerIO;
        protected MethodListConditionInfo(){}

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

        #region Operations

        public void ApplyNames(DeviceIOCollection collection, bool withPrefix)
        {
            // Materialized once so that inputs and outputs both zip from the first name.
            string[]
                names = GetNames(withPrefix).ToArray();
            // Zip stops at the shorter side, so surplus IOs keep their names and surplus names are
            // dropped.
            var
                namedIos=new IEnumerable<DeviceIO>[] {collection.Inputs, collection.Outputs}.
                    Select(devices => devices.Select(device => device.NetIO)).
                    SelectMany(ios => ios.Zip(names, (io, name) => new {io, name}));
            foreach(var entry in namedIos)
                entry.io.Name = entry.name;
        }
        public IEnumerable<string> GetNames(bool withPrefix)
        {
            // For IOPerCard 4, card 0 gets indices 0 to 3 and card 1 gets 4 to 7. IOPerCard 0
            // yields no names, and a negative value makes Enumerable.Range throw.
            return PRIRORA.LocalIO.Constants.IOCardNamePrefixes.
                SelectMany(
                    ((prefix, cardIndex) =>
                        Enumerable.Range(cardIndex*IOPerCard, IOPerCard).
                            Select(GetLabel).
                            Select(label => withPrefix ? prefix + label : label)));
        }
        #endregion

        /// <summary>
        /// Receives the global index across all cards, not the position within one card.
        /// </summary>
        protected abstract string GetLabel(int ioIndex);
    }
}
