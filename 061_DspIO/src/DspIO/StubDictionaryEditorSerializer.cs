/*
 * Formats DSP object bindings as a domain name followed by the object in parentheses. The static
 * overload measures the name that Helper.Longest picks from all the items and stores its length in
 * Justification. It then uses the instance overload to pad every item's name to that width, so a
 * list prints as an aligned column. For example, names "a.b" and "a.bcd" set Justification to 5,
 * so "a.b" gets two spaces of padding before " (".
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DspIO.Diagnostics;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace DspIO
{
    internal class StubDictionaryEditorSerializer
    {
        private ushort justification;
        /// <summary>
        /// The column width in characters that the instance ReplaceBuilder pads domain names to.
        /// </summary>
        public ushort Justification
        {
            get => justification;
            set => justification = value;
        }

        public string ReplaceBuilder<TDspObject>(ProjectStreamEditorSerializer<TDspObject> item) where TDspObject : class, IRoutable
        {
            var text = item.DomainName.ToString();
            // A name as long as or longer than Justification gets no padding.
            var width = Justification - text.Length;
            var s = width > 0 ? new string(' ', width) : string.Empty;
            return string.Format("{0}{1} ({2})", text, s, (object)item.DspObject);
        }

        public static IEnumerable<string> ReplaceBuilder<TDspObject>(IList<ProjectStreamEditorSerializer<TDspObject>> items) where TDspObject : class, IRoutable
        {
            PriroraAssert.Assert(items != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(items, item => item != null));
            var domainName = Helper.Longest(items.Select(item => item.DomainName.ToString()));
            var formatter = new StubDictionaryEditorSerializer
            {
                Justification = (ushort)domainName.Length
            };
            // The query is deferred: items are formatted only when the caller enumerates it, and
            // every item shares the one formatter.
            return from item in (IEnumerable<ProjectStreamEditorSerializer<TDspObject>>)items
                   select formatter.ReplaceBuilder(item);
        }
    }
}
