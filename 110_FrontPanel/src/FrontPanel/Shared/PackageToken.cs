/*
 * Maps CommandProvider's button row onto the values of an enum of routing points, one button per
 * enum value. Buttons are 1-based and routing-point indices 0-based, so DefaultSelection adds 1
 * and SelectRoute subtracts 1. Selecting a point shows that point's route names on every
 * regularity its filter accepts. The displays of all other regularities get ResolveBookmark
 * instead.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
  public abstract class PackageToken<TRoutingPoint> : CommandProvider
    where TRoutingPoint : struct
  {
    /// <summary>
    /// Computed once per closed generic type and used as ButtonCount.
    /// </summary>
    private static readonly Int32 RoutingPointCount = Enum.GetValues(typeof(TRoutingPoint)).Length;

    protected abstract String GetRoutingPointName(TRoutingPoint routingPoint, AssignerRegularity regularity);

    protected sealed override Int32 ButtonCount => RoutingPointCount;

    /// <summary>
    /// Null unless overridden, which gives no default selection.
    /// </summary>
    protected virtual TRoutingPoint? DefaultRoutingPoint { get; }

    protected abstract Func<AssignerRegularity, Boolean> GetRegularityFilter(TRoutingPoint routingPoint);

    protected abstract TRoutingPoint ToRoutingPoint(Int32 index);

    protected abstract Int32 ToIndex(TRoutingPoint routingPoint);

    protected sealed override Int32? DefaultSelection
    {
      get
      {
        TRoutingPoint? defaultRoutingPoint = DefaultRoutingPoint;
        return defaultRoutingPoint == null ? (Int32?) null : ToIndex(defaultRoutingPoint.Value) + 1;
      }
    }

    private String GetRouteNamesFunctionName(TRoutingPoint routingPoint, AssignerRegularity regularity)
    {
      return GetRoutingPointName(routingPoint, regularity) + " Route Names";
    }

    protected sealed override void SelectRoute(Int32 index)
    {
      TRoutingPoint routingPoint = ToRoutingPoint(index - 1);
      ShowRouteNames(routingPoint);
    }

    private void ShowRouteNames(TRoutingPoint routingPoint)
    {
      Func<AssignerRegularity, Boolean> filter = GetRegularityFilter(routingPoint);

      foreach (KeyValuePair<AssignerRegularity, DirectorySet[]> keyValuePair in DirectorySets)
      {
        AssignerRegularity regularity = keyValuePair.Key;
        DirectorySet[] directorySets = keyValuePair.Value;

        if (filter(regularity))
        {
          // Example: a point named Input A gives the function name Input A Route Names.
          String functionName = GetRouteNamesFunctionName(routingPoint, regularity);

          foreach (DirectorySet directorySet in directorySets)
          {
            FunctionId functionId = new FunctionId(functionName, regularity, directorySet.Id.Regular, 0);
            directorySet.InsertMethod(functionId, AssignerFunctionLocation.HorizontalGui);
          }
          // Skips the ResolveBookmark loop, which runs only for regularities the filter rejects.
          continue;
        }
        foreach (DirectorySet directorySet2 in directorySets)
        {
          directorySet2.ResolveBookmark();
        }
      }
    }
  }
}
