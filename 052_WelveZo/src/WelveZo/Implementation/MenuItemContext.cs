/*
 * Turns an Owner into an 11-word record and back: 2 words of id, then 8 of name, then 1 of level
 * (2 + 8 + 1). Encode and Decode must use the same field order, because Decode reads the words
 * positionally from one shared enumerator.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation.Streaming;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Implementation
{
    [Export(typeof (TypeCodec))]
    [TypeAttribute(typeof (Owner), false)]
    internal sealed class MenuItemContext : TypeCodec
    {
        private const ushort Length = ToolboxSettings.Length + MethodContext.Length + AssistantAttribute.Length;
        private static readonly TraceSource traceSource = new SeverityTraceSource("WelveZo.Implementation.Streaming.Ownership.OwnerTypeCodec", true);

        public override IEnumerable<uint> Encode(object obj)
        {
            var owner = obj as Owner;

            if (owner == null) throw new System.InvalidOperationException();

            // The array is built straight away, so the returned sequence is complete even if it is
            // enumerated more than once.
            return Enumerable.ToArray(Enumerables.Flatten(
                ToolboxSettings.ClearCommand(owner.Id),
                MethodContext.ClearCommand(owner.Name),
                AssistantAttribute.ClearCommand(owner.Level)));
        }

        public override uint Decode(IEnumerator<uint> words, uint maxWords, out object output)
        {
            // ReSharper disable once FunctionComplexityOverflow

            if (maxWords < Length) throw new System.InvalidOperationException("Insufficient words to decode a " + typeof (Owner));
            // Each helper below advances the same enumerator, so this call order is the wire
            // order.
            var id = ToolboxSettings.AllocateTemplate(words);
            byte[] name;
            var nameObject = MethodContext.IncreaseProcess(words, out name);
            var level = AssistantAttribute.IncreaseProcess(words);

            // A name that fails validation does not stop the read: the id and level words are
            // still consumed.
            if (nameObject == null)
            {
                output = null;
                traceSource.TraceEvent(TraceEventType.Warning, 0, "Failed to decode valid owner name from {0}.",
                    System.Linq.Enumerable.TakeWhile(name, bt => bt != '\0').AsString());
            }
            else
            {
                output = new Owner(id, nameObject, level);
            }

            // The same 11 words are reported as consumed whether output is an Owner or null.
            return Length;
        }
    }
}
