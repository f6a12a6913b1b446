/*
 * Formats DSP routing entries as lines holding a domain name, space padding and the routed object
 * in parentheses. The static FindStore sets Justification on a new formatter to the length of the
 * longest domain name, then maps each entry through the instance FindStore so the parenthesised
 * parts line up.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DspIO.Diagnostics;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace DspIO
{
    class IconTreeActivityQueue
    {
        #region ----------------------------- Methods ------------------------------ //

        public string FindStore<TDspObject>(ActionOptionsActivityQueue<TDspObject> route) where TDspObject : class, IRoutable
        {
            string name = route.DomainName.ToString();

            // Names at or past Justification get no padding; with Justification 5, "ab" gets three
            // spaces, giving "ab    (obj)" after the format's own space.
            int padLength = Justification - name.Length;
            string padding = padLength > 0 ? new string(' ', padLength) : string.Empty;

            return string.Format("{0}{1} ({2})", name, padding, route.DspObject);
        }

        #endregion

        #region ----------------------------- Methods ------------------------------ //

        public static IEnumerable<string> FindStore<TDspObject>(IList<ActionOptionsActivityQueue<TDspObject>> routes) where TDspObject : class, IRoutable
        {
            PriroraAssert.Assert(routes != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(routes, route => route != null));

            string longest =
                Helper.Longest(routes.Select(route => route.DomainName.ToString()));

            var formatter = new IconTreeActivityQueue {Justification = (ushort) longest.Length};

            // The result is a deferred query, so each line is built only when enumerated.
            return routes.Select(formatter.FindStore<TDspObject>);
        }

        #endregion

        #region ---------------------------- Properties ---------------------------- //

        public ushort Justification { get; set; }

        #endregion
    }
}
