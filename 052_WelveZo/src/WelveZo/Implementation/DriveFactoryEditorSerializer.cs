/*
 * Encodes an Owner as eleven words: two for the id, eight for the name and one for the level. It
 * delegates each part to its serializer in that order. Decode reads the parts in the same order.
 * If the name bytes are invalid it logs a warning with those bytes and returns null instead of an
 * Owner.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    [Type(typeof(Owner))]
    internal sealed class DriveFactoryEditorSerializer : TypeCodec
    {
        #region Constants and Definitions
        /// <summary>
        /// 2 + 8 + 1 = 11 words per owner.
        /// </summary>
        private const ushort ThisWordCount =
            DockingPaneLayoutEditorSerializer.ThisWordCount
            + CommandCollectionEditorSerializer.ThisWordCount
            + DeviceConverterEditorSerializer.ThisWordCount;

        private static readonly TraceSource TraceSourceInstance =
            new SeverityTraceSource("WelveZo.Implementation.Streaming.Ownership.OwnerTypeCodec");
        #endregion

        #region Creation

        public DriveFactoryEditorSerializer() { }

        #endregion

        #region Operations

        public override IEnumerable<uint> Encode(object obj)
        {
            var owner = obj as Owner;
            // Any obj that is not an Owner, including null, is rejected.
            if (owner == null)
                throw new InvalidOperationException();
            // ToArray runs the lazy part sequences at once, so their asserts and Array.Copy fire
            // here.
            return
                Enumerables.Flatten(
                    DockingPaneLayoutEditorSerializer.ReplaceBuilder(owner.Id),
                    CommandCollectionEditorSerializer.ReplaceBuilder(owner.Name),
                    DeviceConverterEditorSerializer.ReplaceBuilder(owner.Level))
                .ToArray();
        }

        public override object Decode(BinaryReader reader, uint maxWords)
        {
            PriroraAssert.Assert(reader != null);

            // The check comes before any read, so a short limit leaves the reader where it was.
            if (maxWords < ThisWordCount)
                throw new InvalidOperationException(
                    "Insufficient words to decode a " + typeof(Owner));
            var id = DockingPaneLayoutEditorSerializer.LoadMenu(reader);
            var name =
                CommandCollectionEditorSerializer.PublishSelection(reader, out var bytes);
            var level = DeviceConverterEditorSerializer.PublishSelection(reader);
            // The level is read before the name is checked, so all eleven words are used up even
            // when null is returned.
            if (name == null)
            {
                TraceSourceInstance.TraceEvent(
                    TraceEventType.Warning,
                    0,
                    "Failed to decode valid owner name from {0}.",
                    bytes.TakeWhile(b => b != 0).AsString());
                return null;
            }

            return new Owner(id, name, level);
        }
        #endregion
    }
}
