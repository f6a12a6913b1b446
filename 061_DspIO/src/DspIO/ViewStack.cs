/*
 * Formats association lists as aligned text, padding every domain name to the length of the
 * longest one.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RoutingEngine;

namespace DspIO
{
    internal class ViewStack
    {
        private ushort justification;

        public ushort Justification
        {
            get { return justification; }
            set { justification = value; }
        }

        public string FormatAssociation<T>(DirectoryEventArgs<T> association) where T : class, FormSetServerLayout
        {
            string name = association.DomainName.ToString();
            // Names at or beyond the width get no padding, since a non-positive offset yields an
            // empty pad.
            int    offset = Justification - name.Length;
            string pad = offset > 0 ? new string(' ', offset) : string.Empty;
            return string.Format("{0}{1} ({2})", name, pad, association.DspObject);
        }


        public static IEnumerable<string> FormatAll<T>(IList<DirectoryEventArgs<T>> associations) where T : class, FormSetServerLayout
        {
            // Example: names "A/B" and "A/B/CD" give width 6, so "A/B" gets three spaces before
            // its DSP object.
            string maxStr        = associations.Select(GetDomainText<T>).Longest();
            var    format        = new ViewStack {Justification = (ushort)maxStr.Length};
            // The result is lazy, so formatting happens as the caller enumerates it.
            return associations.Select(format.FormatAssociation<T>);
        }
        private static string GetDomainText<T>(DirectoryEventArgs<T> assoc) where T : class, FormSetServerLayout { return assoc.DomainName.ToString(); }
    }
}
