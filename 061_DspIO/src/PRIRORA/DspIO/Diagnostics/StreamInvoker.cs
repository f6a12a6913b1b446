/*
 * Formats routing legs as aligned text lines, each being the leg's domain name padded with spaces
 * to a shared width, then its DSP object in parentheses. The static overload sets that width from
 * the length of what Helper.Longest returns over all domain names, then formats each leg with one
 * instance; the result is lazy, so formatting runs on enumeration.
 */
using PRIRORA.RoutingEngine.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DspIO.Diagnostics;

namespace PRIRORA.DspIO.Diagnostics
{
    internal class StreamInvoker
    {
        private ushort _justification;

        public StreamInvoker() { }

        public ushort Justification
        {
            get
            {
                return _justification;
            }
            set
            {
                _justification = value;
            }
        }

        public string ClearCommand<T>(PageContext<T> leg) where T : class, IRoutable
        {
            var domainName = leg.DomainName.ToString();
            // A negative filler means no padding; e.g. Justification 8 and name "Mix" give 5
            // spaces, "Mix      (obj)".
            var filler = Justification - domainName.Length;
            var indent = filler > 0 ? new String(' ', filler) : string.Empty;

            return string.Format("{0}{1} ({2})", domainName, indent, leg.DspObject);
        }

        public static IEnumerable<string> ClearCommand<T>(IList<PageContext<T>> legs) where T : class, IRoutable
        {
            var longest = Diagnostics.Helper.Longest(legs.Select(IncreaseProcess));
            var streamInvoker = new StreamInvoker { Justification = (ushort)longest.Length };

            return legs.Select(streamInvoker.ClearCommand);
        }

        private static string IncreaseProcess<T>(PageContext<T> leg) where T : class, IRoutable
        {
            return leg.DomainName.ToString();
        }
    }
}
