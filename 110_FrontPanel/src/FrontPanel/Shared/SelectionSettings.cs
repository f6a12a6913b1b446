/*
 * A three-button routing selector for Input A, Input B and the output, with the output selected by
 * default. Each routing point has a filter that decides which regularities show its route names.
 * Both inputs use DetachAction and the output uses CleanImage.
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
  public sealed class SelectionSettings : PackageToken<SelectionSettings.ContextTable>
  {
    public enum ContextTable
    {
      nextPropStore,
      syncObjectCache,
      activeManager
    }

    /// <summary>
    /// activeManager has index 2, so the default selection is button 3.
    /// </summary>
    protected override ContextTable? DefaultRoutingPoint => ContextTable.activeManager;
    protected override String FunctionName => "SelectRouting";

    protected override String GetRoutingPointName(ContextTable routingPoint, AssignerRegularity regularity)
    {
      switch (routingPoint)
      {
        case ContextTable.nextPropStore:
          return "Input A";
        case ContextTable.syncObjectCache:
          return "Input B";
        case ContextTable.activeManager:
          // The output's label depends on the regularity: TB Out where SplitFile is true, Output
          // otherwise.
          return RegistryManagerServerLayout.SplitFile(regularity)
            ? "TB Out"
            : "Output";
        default:
          throw new ArgumentOutOfRangeException(nameof(routingPoint));
      }
    }

    protected override Func<AssignerRegularity, Boolean> GetRegularityFilter(ContextTable routingPoint)
    {
      // Every enum value has an entry in RegularityFilters, so lookups for the three defined
      // points succeed.
      return RegularityFilters[routingPoint];
    }

    protected override ContextTable ToRoutingPoint(Int32 index)
    {
      // A cast of any other integer is not rejected here, but the RegularityFilters lookup in
      // GetRegularityFilter throws for it.
      return (ContextTable) index;
    }

    protected override Int32 ToIndex(ContextTable routingPoint)
    {
      return (Int32) routingPoint;
    }

    private static readonly Dictionary<ContextTable, Func<AssignerRegularity, Boolean>> RegularityFilters = new Dictionary<ContextTable, Func<AssignerRegularity, Boolean>>
        {
          {
            ContextTable.nextPropStore,
            IsInputAAvailable
          },
          {
            ContextTable.syncObjectCache,
            IsInputBAvailable
          },
          {
            ContextTable.activeManager,
            IsOutputAvailable
          }
        };

    private static Boolean IsInputAAvailable(AssignerRegularity regularity)
    {
      return RegistryManagerServerLayout.DetachAction(regularity);
    }

    private static Boolean IsInputBAvailable(AssignerRegularity regularity)
    {
      return RegistryManagerServerLayout.DetachAction(regularity);
    }

    private static Boolean IsOutputAvailable(AssignerRegularity regularity)
    {
      return RegistryManagerServerLayout.CleanImage(regularity);
    }
  }
}
