/*
 * Turns a dictionary of DSP destinations into numbered switch functions, one for each destination,
 * keyed by its position plus a start index. Each switch is made by RealToSwitch from the selector
 * function's ID and carries two legends: the padded number, and the number with the currently
 * routed source name. When a destination's labeller reports a new routed source name, that
 * switch's legends are replaced.
 */
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.DspIO;
using PRIRORA.GenericFunctionLib;
using PRIRORA.Severity;

namespace PRIRORA.ConsoleRouting.RemoteClientSupport {
    public static class MultiDspRoutePointSwitching {
        private class RoutePointSwitch {
            private readonly int m_startIndex;
            private readonly AssignerFunction m_switchFunction;
            private readonly string m_nIndexLegend;
            private readonly RoutedSourceNameLabeller m_nameLabeller;

            public RoutePointSwitch(NetworkTypes.FunctionId functionId, int startIndex, IDspDest dspDest, RoutedSourceNameLabeller nameLabeller) {
                m_startIndex = startIndex;
                // The number is padded on the right to four characters, so 3 becomes "3   ". A
                // number of four or more digits is left as it is.
                m_nIndexLegend = (m_startIndex.ToString(System.Globalization.CultureInfo.InvariantCulture)).PadRight(4);
                m_nameLabeller = nameLabeller;
                m_nameLabeller.RoutedSourceNameChanged += NChanged;

                m_switchFunction = new RealToSwitch(
                    functionId,
                    functionId.Name + "." + startIndex,
                    LegendCallback(),
                    startIndex).SwitchFunction;
            }

            public AssignerFunction SwitchFunction {
                get { return m_switchFunction; }
            }

            private string[] LegendCallback() {
                return new string[] { m_nIndexLegend, string.Format("{0}: {1}", m_startIndex, m_nameLabeller.GetRoutedSourceName())};
            }

            private void NChanged(object sender, System.EventArgs e) {
                // The lock serialises legend replacement when several name-change events arrive
                // together.
                lock (m_switchFunction) {       // Lock for possible multiple events
                    m_switchFunction.ReplaceLegends(LegendCallback(), true);
                }
            }
        }

        public static System.Collections.Generic.Dictionary<int, AssignerFunction> AdaptDestSelectorFunction(IntRealGenericFunction destSelectorFunction, System.Collections.Generic.Dictionary<IDspDest, RoutedSourceNameLabeller> dspDests, int startIndex = 1) {
            var functionId = destSelectorFunction.GenericAssignerFunction.Id;
            // Example: with startIndex 1, a selector named "Sel" and two destinations, the keys
            // are 1 and 2 and the switch names are "Sel.1" and "Sel.2", numbered in the
            // dictionary's enumeration order. Only SwitchFunction is returned. Each
            // RoutePointSwitch stays reachable through its subscription to the labeller's event.
            return dspDests.Select((dspDest, i) => new { dspDest = dspDest.Key, n = i + startIndex, nameLabeller = dspDest.Value })
                .ToDictionary(x => x.n, x => new RoutePointSwitch(functionId, x.n, 
                    x.dspDest, x.nameLabeller).SwitchFunction);
        }
    }
}
