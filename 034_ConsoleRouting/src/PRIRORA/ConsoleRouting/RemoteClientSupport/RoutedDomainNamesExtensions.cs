/*
 * Prefixes a route name with its format component's label when a routable point has more than one
 * leg, and blanks the displays of a set of name assigner functions.
 */
using PRIRORA.RoutingEngine;
using PRIRORA.ConsoleRouting.RemoteClientSupport;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;
using System.Collections.Generic;
using System.Globalization;
using PRIRORA.ConsoleIO;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes;

// ReSharper disable once CheckNamespace
namespace PRIRORA.ConsoleRouting.RemoteClientSupport
{
    public static class RoutedDomainNamesExtensions
    {
        public static string GetFormatLabelledRouteNameString(this IHasLegs legs,
                                                              int formatComponentNumber,
                                                              string routeName)
        {
            // A single-leg point shows the bare route name with no label.
            if (legs.NumLegs() <= 1) return routeName;
            string[] labels = legs?.FormatLabeller?.ComponentLabels;
            // The label comes from the labeller's list, 1-based. With labels {"L","R"} and
            // component 2 the result is "R: Mic 1". With no labeller, component 2 gives "2: Mic
            // 1".
            string label = labels != null && labels.Length >= formatComponentNumber
                               ? labels[formatComponentNumber - 1]
                               : formatComponentNumber.ToString(CultureInfo.InvariantCulture);
            return $"{label}: {routeName}";
        }

        public static void ClearNames(this IEnumerable<DomainNamesAssignerFunction> functions)
        {
            // Sending an empty value clears what each function's displays show.
            foreach (DomainNamesAssignerFunction function in functions)
                function.SendToDisplays(new StringListValueEventArgs());
        }

        public static void ClearNames(this IEnumerable<IoPhysicalDeviceNameAssignerFunction> functions)
        {
            foreach (IoPhysicalDeviceNameAssignerFunction function in functions)
                function.SendToDisplays(new DomainNamesValueEventArgs());
        }
    }
}
