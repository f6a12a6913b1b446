using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.DspIO.Diagnostics
{
    class Formatting
    {
        // Column width to which domain names are padded.
        public ushort DomainNameWidth { get; set; }

        // Formats a DSP I/O object name (aka domain name with type) for display, assuming its type and domain name are aligned to a column
        // based on the domain name width.
        public string FormatName<TDspObject> (NamedRoutable<TDspObject> d)
            where TDspObject : class, IRoutable
        {
            string domName = d.DomainName.ToString ();
            // Names longer than the width get no padding rather than being truncated; a zero width
            // therefore leaves every name unpadded.
            int domNameSpace = DomainNameWidth - domName.Length;
            string domNamePad = domNameSpace > 0 ? new string (' ', domNameSpace) : String.Empty;
            return $"{domName}{domNamePad} ({d.DspObject})";
        }

        // Given a collection of DSP objects containing domain names, returns strings containing the domain name and type for each,
        // aligned to a fixed column width based on the maximum domain name length.
        public static IEnumerable<string> FormatEntireTable<TDspObject>
                (IList<NamedRoutable<TDspObject>> objs) where TDspObject : class, IRoutable
        {
            PriroraAssert.Assert (objs != null);
            // Every element is dereferenced for its domain name, so the list must hold no null
            // entries.
            PriroraAssert.Assert (PriroraAssert.ForAll (objs, c => c != null));

            // First find the longest domain name, then we know how to pad to make things line up.
            string longestDomName = Helper.Longest (objs.Select (c => c.DomainName.ToString ()));
            // The cast to ushort wraps for names of 65536 characters or more, which would give a
            // smaller width than the longest name.
            var formatter = new Formatting { DomainNameWidth = (ushort) longestDomName.Length };

            // The result is lazy: names are formatted only when enumerated, so changes to objs
            // before then show up in the output.
            return objs.Select<NamedRoutable<TDspObject>, string> (formatter.FormatName);
        }
    }
}
