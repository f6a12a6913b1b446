/*
 * Prints a console table of routing devices with their names and the clock source read from each
 * device's latest clocking status, under the header "sync to external". The layout is built once
 * and reused by each call.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.CmdInterp.OutputFormatting;
using SolteRen.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
  internal static class TextFileAttribute
  {
    /// <summary>
    /// Build's first selector reaches the latest clocking status, and its second selector reads
    /// ClockSource from it.
    /// </summary>
    private static readonly Tabulator<RoutingDevice> table = new Tabulator<RoutingDevice>(
                                                new ColumnDefinition<RoutingDevice>(
                                                  "name", c => c.Names
                                                ),
                                                ColumnDefinition<RoutingDevice>.Build(
                                                  "sync to external", d => d.ClockingStatusHandler.LatestStatus, c => c.ClockSource
                                                )
                                        );

    public static void AddCommand(IEnumerable<RoutingDevice> allDevices, bool verbose)
    {
      PriroraAssert.Assert(allDevices != null, "allDevices != null");

      Console.WriteLine(table.Tabulate(allDevices, verbose));
    }
  }
}
