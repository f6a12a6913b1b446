namespace DspIO {
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.DspIO;
    using PRIRORA.DspIO.Diagnostics;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine.IO;
    using PRIRORA.UtilsLib;

    /// Storage for global state so that routes can be displayed in
    /// right-aligned format.
    internal class VectorLoaderConditionSet {
        private ushort justification;

        /// The maximum length of any left-aligned I/O Net domain name,
        /// used to get the element delimiters "->" "-|" to line up.
        public ushort Justification {
            get { return justification; }
            set { justification = value; }
        }

        //---------- Public Methods

        /// Converts an IDspObject and its associated memory location to a
        /// string.
        /// <typeparam name="TDspObject">The type of DSP object to
        /// display.</typeparam>
        /// <param name="item">The object (block or pad) to
        /// display.</param>
        /// <returns>A string that displays the pad and its memory location.
        /// </returns>
        public string PublishAssistant<TDspObject>(TemplateDesignerConditionSet<TDspObject> item) where TDspObject : class, IRoutable {
            var name = item.DomainName.ToString();
            // Padding fills the name out to Justification so the memory location column lines up.
            // For example, Justification 8 and name "mix" give 5 spaces. A name at or over
            // Justification gets no spaces rather than a negative count.
            var padding = Justification - name.Length;
            var spaces = padding > 0 ? new string(' ', padding) : string.Empty;
            return string.Format("{0}{1} ({2})", name, spaces, item.DspObject);
        }

        //---------- Public Class (Static) Methods

        /// Converts IDspObjects and their associated memory locations to strings.
        /// <typeparam name="TDspObject">The type of DSP object to
        /// display.</typeparam>
        /// <param name="items">The pads to display.  Must contain only non-null
        /// values.</param>
        /// <returns>Strings that displays the pads and their memory locations.
        /// </returns>
        public static IEnumerable<string> PublishAssistant<TDspObject>(IList<TemplateDesignerConditionSet<TDspObject>> items) where TDspObject : class, IRoutable {
            PriroraAssert.Assert(items != null);
            // Precondition: the list and every element must be non-null, because each element's
            // DomainName is read.
            PriroraAssert.Assert(PriroraAssert.ForAll(items, item => item != null));

            // The longest domain name among these items sets the column width for all of them.
            // Alignment therefore holds only within one call.
            var longest = Helper.Longest(items.Select(item => item.DomainName.ToString()));

            // The width is cast to ushort, so a name longer than 65535 characters would wrap.
            var formatter = new VectorLoaderConditionSet { Justification = (ushort)longest.Length };
            // The result is lazy. Each string is formatted when enumerated, using the formatter
            // captured here.
            return items.Select(formatter.PublishAssistant<TDspObject>);
        }
    }
}
