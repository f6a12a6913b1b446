/*
 * Implements the FORCE console command, which forces a named device driver onto MADI ports. A
 * device type is required. After that, the "all" switch selects every primary port of every range,
 * a host number alone selects every primary port of one range, and a host plus a port selects a
 * single port. Each path resolves device settings from the type name, stops quietly if that lookup
 * yields null, and calls the device manager's force operation per port, printing the results.
 * Exceptions inside the handler are caught and printed.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO.Diagnostics
{
  [Export(typeof(CommandBase))]
  sealed class FormAttribute : CommandBase
  {
    readonly Cmd cmd;

    [ImportingConstructor]
    FormAttribute()
    {
      cmd = new Cmd("FORCE",
        "Forces instances of device drivers on I/O ports.",
        DeleteStore,
        new MandatoryArgument("deviceType", "Type of device to configure (string - use \"supported\" switch to see valid input)."),
        OptionalHostArgument,
        OptionalPortArgument,
        SwitchAllArgument);
    }

    public override Cmd Cmd
    {
      get { return cmd; }
    }

    void DeleteStore(UserArgumentValues argumentValues)
    {
      try
      {
        string supportedDevice;
        var specifiedTransmitDevice = argumentValues.GetValueForArgument("deviceType", out supportedDevice);
        if (!specifiedTransmitDevice)
        {
          Console.WriteLine("You must specify the type of device in order to force an instance of the driver.");
          return;
        }

        // With "all" present, any host or port values are ignored.
        if (argumentValues.ArgumentIsPresent("all"))
        {
          ResolveSymbol(supportedDevice);
        }
        else
        {
          int i;
          var specifiedHost = argumentValues.GetInt32ValueForArgument(OptionalHostArgument.Name, out i);
          if (!specifiedHost)
          {
            Console.WriteLine("You must specify a port range number or use the \"all\" argument.");
            return;
          }
          int j;
          var specifiedPort = argumentValues.GetInt32ValueForArgument(OptionalPortArgument.Name, out j);
          if (specifiedPort)
          {
            GenerateProject(i, j, supportedDevice);
          }
          else
          {
            InsertBuilder(i, supportedDevice);
          }
        }
      }
      catch (Exception ex)
      {
        Console.WriteLine("Encountered an error forcing devices: {0}", ex.Message);
      }
    }

    void InsertBuilder(int host, string deviceType)
    {
      var madiPortRange = GetMadiPortRange(host);
      if (madiPortRange == null)
      {
        return;
      }
      // The range is checked before the settings, so an unknown range returns without looking up
      // the device type.
      var deviceSettings = GetDeviceSettings(deviceType);
      if (deviceSettings == null)
      {
        return;
      }
      // Port labels are built as the host followed by IndexOnHost plus one, so the port with
      // IndexOnHost 2 on host 4 prints as 4.3.
      foreach (var port in madiPortRange.PrimaryMadiPortDrivers)
      {
        Console.WriteLine(
          DeviceManager.ForceDevice(deviceSettings, port.GlobalIndex) ?
            "Forced {0} on {1}." :
            "Failed to force {0} on {1}.",
          deviceType,
          String.Format("{0}.{1}", host, port.IndexOnHost + 1));
      }
    }

    void GenerateProject(int host, int portIndex, string deviceTerminal)
    {
      var madiPort = GetMadiPort(host, portIndex);
      if (madiPort == null)
      {
        return;
      }
      var deviceSettings = GetDeviceSettings(deviceTerminal);
      if (deviceSettings == null)
      {
        return;
      }
      // Here the label uses the port index exactly as typed, not shifted by one.
      var portNumber = String.Format("{0}.{1}", host, portIndex);
      Console.WriteLine(
        DeviceManager.ForceDevice(deviceSettings, madiPort.GlobalIndex) ?
          "Forced {0} on {1}." :
          "Failed to force {0} on {1}.",
        deviceTerminal,
        portNumber);
    }

    void ResolveSymbol(string deviceTerminal)
    {
      var deviceSettings = GetDeviceSettings(deviceTerminal);
      if (deviceSettings == null)
      {
        return;
      }
      var orderedPorts = from madiPortRange in DeviceManager.MadiPortRangeDrivers
        from port in madiPortRange.PrimaryMadiPortDrivers
        select new { portRange = madiPortRange, port = port };
      // The query is lazy: ForceDevice runs for each port only as the foreach below enumerates it.
      // Only failing ports produce a label, with both numbers shifted to start at one; for
      // example, range GlobalIndex 0 with port IndexOnHost 2 prints as 1.3.
      var failedPorts = from port in orderedPorts
        where !DeviceManager.ForceDevice(deviceSettings, port.port.GlobalIndex)
        select String.Format("{0}.{1}", port.portRange.GlobalIndex + 1, port.port.IndexOnHost + 1);
      foreach (var portNumber in failedPorts)
      {
        Console.WriteLine("Failed to force device on {0}.", portNumber);
      }
    }
  }
}
