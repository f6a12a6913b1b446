using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice;

namespace PRIRORA.LocalIO
{
    /// <summary>
    /// Supplementary methods and properties for extension to all <see cref="DeviceIOCollection"/> types
    /// </summary>
    [PublicAPI]
    internal abstract class TemplateContextActivityService
    {
        #region Methods

        /// <summary> Return the IO number string to be added to the IO Names of a <see cref="DeviceIOCollection"/> </summary>
        /// <param name="ioIndex">The 0-based IO index from which to generate the IO Name string</param>
        /// <returns>A formatted IO Name</returns>
        [NotNull, Pure]
        protected abstract string LoadActivity(int ioIndex);

        /// <summary>
        /// Publish the appropriate IO Names to all <paramref name="deviceIOCollection"/> <see cref="DeviceIO"/> objects 
        /// in both DeviceIOCollection.Inputs and DeviceIOCollection.Outputs
        /// </summary>
        /// <param name="deviceIOCollection">[Required] The DeviceIOCollection into which the IO Names will be published.</param>
        /// <param name="prependPrefix">Whether or not to prepend the Card IO Name prefix</param>
        public void IncreaseAction([NotNull] DeviceIOCollection deviceIOCollection, bool prependPrefix)
        {
            // Materialised once so the inputs and the outputs both zip against the same name list
            // from the start.
            var componentNames = CloseStub(prependPrefix).ToArray();

            // Inputs and outputs are each paired with the names from index 0; Zip stops at the
            // shorter side, so surplus IOs keep their old name and surplus names are ignored.
            var numberedNamedNetIoContainers =
                from netIo in new IEnumerable<DeviceIO>[] { deviceIOCollection.Inputs, deviceIOCollection.Outputs }
                    .Select(deviceIOs => deviceIOs.Select(deviceIO => deviceIO.NetIO))
                from ioNameNetIoContainer in netIo.Zip(componentNames, (io, name) => new FormStackActivityService<Io, string>(io, name))
                select ioNameNetIoContainer;

            foreach (var numberedNamedNetIoContainer in numberedNamedNetIoContainers)
            {
                numberedNamedNetIoContainer.io.Name = numberedNamedNetIoContainer.name;
            }
        }

        /// <summary>
        /// Returns the IO Name collection for all card prefixes based on the current <see cref="IOPerCard"/>
        /// </summary>
        /// <param name="prependPrefix">Whether or not to prepend the Card IO Name prefix</param>
        /// <returns>IEnumerable[string]</returns>
        public IEnumerable<string> CloseStub(bool prependPrefix)
        {
            // Captures the settings so the lazy query reads prependPrefix as passed, not as later
            // changed.
            var ioNameGenerator = new IoNameGenerator
            {
                owner = this,
                prependPrefix = prependPrefix
            };

            // Lazy: IOPerCard and LoadActivity are read on enumeration, and each card index comes
            // from the prefix position.
            return Constants.IOCardNamePrefixes.SelectMany(ioNameGenerator.GenerateNames);
        }

        #endregion Methods

        #region Properties

        /// <summary> Gets or sets the number of I/O per card </summary>
        public int IOPerCard { get; set; }

        /// <summary> Gets or sets the number of components per I/O </summary>
        public int ComponentsPerIO { get; set; }

        #endregion Properties

        private sealed class IoNameGenerator
        {
            [NotNull] public TemplateContextActivityService owner;
            public bool prependPrefix;

            [NotNull]
            internal IEnumerable<string> GenerateNames([NotNull] string ioNamePrefix, int cardIndex)
            {
                // Indices run across cards, so card 1 with 4 IOs per card asks for names of
                // indices 4 to 7; IOPerCard of 0 yields no names.
                return from channelIndex in Enumerable.Range(cardIndex * owner.IOPerCard, owner.IOPerCard)
                       let channelNumberStr = owner.LoadActivity(channelIndex)
                       select prependPrefix ? ioNamePrefix + channelNumberStr : channelNumberStr;
            }
        }
    }
}
