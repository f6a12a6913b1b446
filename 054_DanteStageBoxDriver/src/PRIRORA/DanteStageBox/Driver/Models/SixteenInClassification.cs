/*
 * Base classification for the 16-input models. It fixes ModelIds to a single shared Id64, and
 * subclasses supply the title and DefaultName. ModelIds is sealed, so every subclass reports the
 * same model id.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using PRIRORA.TempestDante.IODevice;
using SolteRen;

namespace PRIRORA.DanteStageBox.Driver.Models
{
    public abstract class SixteenInClassification : PriroraDeviceClassification
    {
        protected SixteenInClassification([NotNull] string title)
            : base(title)
        {
        }


        /// <summary>
        /// Built once per type and yielded by every enumeration of ModelIds, so all callers get the
        /// same instance.
        /// </summary>
        private static readonly Id64 modelId = new Id64(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x0b, 0x17, 0x8c });

        /// <summary>
        ///     Gets the model identifiers of this device.
        /// </summary>
        [NotNull]
        public sealed override IEnumerable<Id64> ModelIds
        {
            get
            {
                yield return modelId;
            }
        }
    }
}
