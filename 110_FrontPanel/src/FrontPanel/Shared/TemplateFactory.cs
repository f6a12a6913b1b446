/*
 * A four-button selector for insert send and return points A and B, with no default and a
 * selection that may be empty. The A points appear on regularities where DetachDevice is true, and
 * the B points where ExtractFunction is true. The A labels gain a trailing A only on regularities
 * that also have B points, so a regularity without B points shows plain Insert Send.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace FrontPanel.Shared
{
  [SuppressMessage("ReSharper", "UnusedType.Global")]
  public sealed class TemplateFactory : PackageToken<TemplateFactory.ResourceFactory>
  {
    public enum ResourceFactory
    {
      nextPropStore,
      syncObjectCache,
      activeManager,
      wrapperDisposed
    }

    /// <summary>
    /// Lets the FileLayout accept having no button selected. DefaultRoutingPoint is not overridden,
    /// so DefaultSelection is null.
    /// </summary>
    protected override Boolean AllowNoSelection => true;

    protected override String FunctionName => "SelectInsertRouting";

    protected override String GetRoutingPointName(ResourceFactory routingPoint, AssignerRegularity regularity)
    {
      switch (routingPoint)
      {
        case ResourceFactory.nextPropStore:
          // Example: where ExtractFunction is true this gives Insert Send A, whose route-name
          // function is Insert Send A Route Names.
          return "Insert Send" + (RegistryManagerServerLayout.ExtractFunction(regularity) ? " A" : "");
        case ResourceFactory.syncObjectCache:
          return "Insert Return" + (RegistryManagerServerLayout.ExtractFunction(regularity) ? " A" : "");
        case ResourceFactory.activeManager:
          return "Insert Send B";
        case ResourceFactory.wrapperDisposed:
          return "Insert Return B";
        default:
          throw new ArgumentOutOfRangeException(nameof(routingPoint));
      }
    }

    protected override Func<AssignerRegularity, Boolean> GetRegularityFilter(ResourceFactory routingPoint)
    {
      return RegularityFilters[routingPoint];
    }

    protected override ResourceFactory ToRoutingPoint(Int32 index)
    {
      // Indices 0 to 3 map to the four points, and SelectRoute passes the button number minus one.
      return (ResourceFactory) index;
    }

    protected override Int32 ToIndex(ResourceFactory routingPoint)
    {
      return (Int32) routingPoint;
    }

    private static readonly Dictionary<ResourceFactory, Func<AssignerRegularity, Boolean>> RegularityFilters = new Dictionary<ResourceFactory, Func<AssignerRegularity, Boolean>>
        {
          {
            ResourceFactory.nextPropStore,
            IsInsertSendAvailable
          },
          {
            ResourceFactory.syncObjectCache,
            IsInsertReturnAvailable
          },
          {
            ResourceFactory.activeManager,
            IsInsertSendBAvailable
          },
          {
            ResourceFactory.wrapperDisposed,
            IsInsertReturnBAvailable
          }
        };

    private static Boolean IsInsertSendAvailable(AssignerRegularity regularity)
    {
      return RegistryManagerServerLayout.DetachDevice(regularity);
    }

    private static Boolean IsInsertReturnAvailable(AssignerRegularity regularity)
    {
      return RegistryManagerServerLayout.DetachDevice(regularity);
    }

    /// <summary>
    /// The B filters use the same test that appends A to the A labels.
    /// </summary>
    private static Boolean IsInsertSendBAvailable(AssignerRegularity regularity)
    {
      return RegistryManagerServerLayout.ExtractFunction(regularity);
    }

    private static Boolean IsInsertReturnBAvailable(AssignerRegularity regularity)
    {
      return RegistryManagerServerLayout.ExtractFunction(regularity);
    }
  }
}
