/*
 * Prints a table of discovered Dante devices to the console. A single static tabulator defines the
 * columns in two groups: the first holds name, manufacturer and discovery time, and the second
 * holds identifiers, router, refresh time and status flags. PrintDevices reports an empty set with
 * a short message. Otherwise it prints the count and then the table, passing the verbose flag on
 * to Tabulate.
 */
using System;
using System.Collections.Generic;
using SolteRen.Browsing;
using PRIRORA.CmdInterp.OutputFormatting;

namespace PRIRORA.DanteDotNet.Diagnostics.Browsing
{
  public static class DevicesPrinter
  {
    private static readonly Tabulator<Device> deviceTabulator
      = new Tabulator<Device>(
        new[]
        {
          new ColumnDefinition<Device>("name",
            x => x.Name),
          new ColumnDefinition<Device>("man",
            x => x.ManufacturerIdCharsAsString),
          new ColumnDefinition<Device>("discovery time",
            x => x.InitialDiscoveryTime)
        },
        new[]
        {
          new ColumnDefinition<Device>("default name",
            x => x.DefaultName),
          new ColumnDefinition<Device>("instance id",
            x => x.DanteInstanceId),
          new ColumnDefinition<Device>("model id",
            x => x.ModelId),
          new ColumnDefinition<Device>("conmon id",
            x => x.ConMonVendorId),
          new ColumnDefinition<Device>("router",
            x => {
              // The router column is blank when RouterInfo is null or empty. Otherwise it joins
              // the info and the version, so info "R" with version 3 becomes "R v3".
              string token = x.RouterInfo;
              return string.IsNullOrEmpty(token)
                ? string.Empty
                : String.Format("{0} v{1}", token, x.RouterVersion);
            }),
          new ColumnDefinition<Device>("refresh",
            x => x.LastRefreshTime.ToLongTimeString()),
          new ColumnDefinition<Device>("lost",
            x => x.LostContact.ToYNString()),
          new ColumnDefinition<Device>("invalid",
            x => x.IsInvalidated.ToYNString())
        }
      );

    public static void PrintDevices(Device[] devicesArray,
                                    bool verbose)
    {
      int count = devicesArray.Length;
      if (count == 0)
      {
        Console.WriteLine("No devices.");
        return;
      }

      Console.WriteLine("Number of devices: " + count);
      Console.WriteLine(
        deviceTabulator.Tabulate((IEnumerable<Device>)devicesArray, verbose));
    }
  }
}
