using System.Collections.Generic;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RoutingEngine.ClientServices.Querying;

public static class FilteringExtensions
{
    public static RoutingAssignerArgs.IoStyle ExtractCommonIoStyle(this IEnumerable<Domain> domains)
    {
        HashSet<RoutingAssignerArgs.IoStyle> hashSet = new HashSet<RoutingAssignerArgs.IoStyle>();
        foreach (Domain domain in domains)
        {
            RoutingAssignerArgs.IoStyle ioStyle = domain.Address.IOStyle;
            // The first domain's style becomes the reference; any later style that differs makes
            // the result NotDefined.
            if (hashSet.Count == 0)
            {
                hashSet.Add(ioStyle);
            }

            if (!hashSet.Contains(ioStyle))
            {
                return RoutingAssignerArgs.IoStyle.NotDefined;
            }
        }

        // An empty input or any style other than Io falls through to Slot.
        if (!hashSet.Contains(RoutingAssignerArgs.IoStyle.Io))
        {
            return RoutingAssignerArgs.IoStyle.Slot;
        }

        return RoutingAssignerArgs.IoStyle.Io;
    }
}
