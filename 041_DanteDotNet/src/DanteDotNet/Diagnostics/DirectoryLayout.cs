namespace PRIRORA.DanteDotNet.Diagnostics
{
  using System;
  using System.Collections.Generic;

  using PRIRORA.CmdInterp.OutputFormatting;

  using PRIRORA.UtilsLib;

  using PRIRORA.DanteDotNet.Routing;

  using FacadeDeviceSampleRateStatus = SolteRen.ConMon.DeviceSampleRateStatus;
  using FacadeRoutingDevice = SolteRen.Routing.Device;

  /// <summary>
  /// Provides additional methods to support diagnostics commands for devices.
  /// </summary>
  internal static class DirectoryLayout
  {
    /// <summary>
    /// Tabulator for devices sample rate status.
    /// </summary>
    private static readonly Tabulator<RoutingDevice> tabulator = new Tabulator<RoutingDevice>(
      new[]
        {
          new ColumnDefinition<RoutingDevice>(
            "name",
            byname => ((FacadeRoutingDevice)byname).Names),
          ColumnDefinition<RoutingDevice>.Build(
            "current rate",
            byname => byname.SampleRateHandler.LatestStatus,
            sample => sample.CurrentRate,
            null)
        },
      new[]
        {
          ColumnDefinition<RoutingDevice>.Build(
            "mode",
            byname => byname.SampleRateHandler.LatestStatus,
            sample => sample.Mode,
            null),
          ColumnDefinition<RoutingDevice>.Build(
            "new rate",
            byname => byname.SampleRateHandler.LatestStatus,
            GetNewRate,
            null),
          ColumnDefinition<RoutingDevice>.Build(
            "available rates",
            byname => byname.SampleRateHandler.LatestStatus,
            sample => sample.AvailableRates.AsString(false, false, ","),
            null)
        });

    /// <summary>
    /// Extracts the new rate.
    /// </summary>
    /// <param name="status">
    /// The device sample rate status.
    /// </param>
    /// <returns>
    /// The new rate, or an empty string if there is none.
    /// </returns>
    private static object GetNewRate(FacadeDeviceSampleRateStatus status)
    {
      // A zero NewRate is shown as a blank cell, not as 0.
      var newRate = status.NewRate;
      // Boxed to object so one column can hold either the number or an empty string.
      return newRate == 0 ? string.Empty : (object)newRate;
    }

    /// <summary>
    /// Print sample rate status for devices.
    /// </summary>
    /// <param name="devices">
    /// The devices to print.
    /// </param>
    /// <param name="verbose">
    /// True if printing should be in verbose mode; false otherwise.
    /// </param>
    public static void EnableQueue(IEnumerable<RoutingDevice> devices, bool verbose)
    {
      // Verbose is passed straight to the tabulator, which has two column sets: name and current
      // rate, then mode, new rate and available rates.
      Console.WriteLine(tabulator.Tabulate(devices, verbose));
    }
  }
}
