using System.Collections.Generic;
using System.Linq;
using PRIRORA.DspIO.Diagnostics;
using PRIRORA.RoutingEngine.IO;

namespace DspIO
{
    internal class BuilderHelper
    {
        /// <summary>
        /// Maximum width of first display column in displayed strings.
        /// </summary>
        public ushort Justification { get; set; }

        /// <summary>
        /// Given the argument, build the string to display.
        /// </summary>
        public string DisconnectNetwork<TDspObject>(XmlFileEventArgs<TDspObject> disposeRegistry) where TDspObject : class, IRoutable
        {
            string domain = disposeRegistry.DomainName.ToString();
            // The column width is a ushort, so the subtraction is done in int. A name longer than
            // the width gives a negative count and no padding, which keeps the string constructor
            // from throwing.
            int padCount = this.Justification - domain.Length;
            string filler = padCount > 0 ? new string(' ', padCount) : string.Empty;
            return string.Format(@"{0}{1} ({2})", domain, filler, disposeRegistry.DspObject);
        }

        /// <summary>
        /// Given an I/O object's iterator, build the list of strings to display,
        /// calibrating their horizontal positions to a tab height.
        /// </summary>
        public static IEnumerable<string> DisconnectNetwork<TDspObject>(IList<XmlFileEventArgs<TDspObject>> registry) where TDspObject : class, IRoutable
        {
            // The widest domain name sets the width for every entry. For names "ab" and "abcd" the
            // width is 4, so "ab" gets two trailing spaces.
            string longest = Helper.Longest(registry.Select(item => item.DomainName.ToString()));
            // Casting to ushort wraps when a name is longer than 65535 characters.
            var info = new BuilderHelper { Justification = (ushort)longest.Length };
            // The result is lazy, so the strings are formatted only when the caller enumerates
            // them, and again on each enumeration.
            return registry.Select(info.DisconnectNetwork);
        }
    }
}
