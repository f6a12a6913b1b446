using System.Collections.Generic;
using PRIRORA.TempestDante.IODevice;
using SolteRen;
using PRIRORA.DanteStageBox.Annotations;
using PRIRORA.DanteStageBox;
using PRIRORA.DanteStageBox.Driver.Construction;

namespace PRIRORA.DanteStageBox.Driver.Models
{
    /// <summary>
    /// 
    /// A device classification instance for the 8x8 Stage Box.
    /// 
    /// </summary>
    public abstract class EightInOutClassification
        : PriroraDeviceClassification
    {
        /// <summary>
        /// Static and shared by every subclass, so compensated and other 8 I/O variants all match
        /// the same model id.
        /// </summary>
        private static readonly Id64 modelId =
            new Id64 (new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x0B, 0x17, 0x8B });

        protected EightInOutClassification (string title)
            : base(title)
        {
        }

        /// <summary>
        /// The device IDs supported by this family of device driver
        /// </summary>
        public sealed override IEnumerable<Id64> ModelIds
        {
            get
            {
                // Yields exactly one id. Any family member is selected by this single model id.
                yield return modelId;
            }
        }
    }
}
