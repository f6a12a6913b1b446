/*
 * Implements the FORCE diagnostic command, which asks the device manager to force a driver of a
 * named device type onto I/O ports. OnCommand reads the device type and then takes one of three
 * paths: the "all" switch goes to RegisterReference for every port of every range, a host number
 * with a port goes to ForcePort, and a host number alone goes to ForcePortRange. Each path first
 * resolves DeviceSettings for the type and stops if that yields null. It then calls
 * DeviceManager.ForceDevice with each target port's GlobalIndex and prints the result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.BulkIO.Diagnostics
{
  /// <summary>
  /// Implements the "FORCE" command which forces instances of device drivers on I/O ports that are specified by attached
  /// arguments.
  /// </summary>
  /// <seealso cref="PRIRORA.BulkIO.Diagnostics.CommandBase" />
  [Export(typeof(CommandBase))]
  sealed class GroupProvider : CommandBase
  {
    [ImportingConstructor]
    private GroupProvider()
    {
      const string name = @"FORCE";
      const string description = @"Forces instances of device drivers on I/O ports.";
      // The deviceType value is a free string. The host and port arguments are optional because
      // OnCommand accepts the "all" switch in their place.
      Argument[] forceCmdParams =
        {
          new MandatoryArgument(@"deviceType", "Type of device to configure (string - use \"supported\" switch to see valid input).", new object[0]),
          OptionalHostArgument, OptionalPortArgument, SwitchAllArgument
        };
      CmdArgsDelegate handle = OnCommand;

      _cmd = new Cmd(name, description, handle, forceCmdParams);
    }

    public override Cmd Cmd => _cmd;

    #region Member variables

    private readonly Cmd _cmd;
    #endregion
    #region Methods

    private void OnCommand([NotNull] UserArgumentValues arguments)
    {
      try
      {
        string deviceType;
        var hasDeviceType = arguments.GetValueForArgument(@"deviceType", out deviceType);
        if (!hasDeviceType)
        {
          Console.WriteLine(@"You must specify the type of device in order to force an instance of the driver.");
          return;
        }
        // The switch is checked before the host number, so when "all" is present any host or port
        // value is ignored.
        if (arguments.ArgumentIsPresent(@"all"))
        {
          RegisterReference(deviceType);
          return;
        }
        int portRangeNumber;
        if (!arguments.GetInt32ValueForArgument(CommandBase.OptionalHostArgument.Name, out portRangeNumber))
        {
          Console.WriteLine(@"You must specify a port range number or use the ""all"" argument.");
          return;
        }
        int portNumber;
        // A port number narrows the action to one port; without one, every primary port in the
        // range is forced.
        if (arguments.GetInt32ValueForArgument(OptionalPortArgument.Name, out portNumber))
        {
          ForcePort(portRangeNumber, portNumber, deviceType);
        }
        else
        {
          ForcePortRange(portRangeNumber, deviceType);
        }
      }
      catch (Exception exception)
      {
        Console.WriteLine("Encountered an error forcing devices: {0}", exception.Message);
      }
    }

    private void ForcePortRange(int portRangeNumber, [NotNull] string deviceType)
    {
      var madiPortRange = GetMadiPortRange(portRangeNumber);
      if (madiPortRange is null)
      {
        return;
      }
      var deviceSetting = GetDeviceSettings(deviceType);
      if (deviceSetting is null)
      {
        return;
      }
      // ForceDevice is tried on each primary port in turn and each outcome is printed, so a
      // failure on one port does not stop the rest. A thrown exception ends the loop and is
      // reported by OnCommand's catch.
      foreach (var primaryMadiPortDriver in madiPortRange.PrimaryMadiPortDrivers)
      {
        // Settings are looked up once and null-checked before the loop, as in ForcePort.
        var forced = DeviceManager.ForceDevice(deviceSetting, primaryMadiPortDriver.GlobalIndex);
        // The full port address is printed so each port in the range can be told apart.
        Console.WriteLine(forced ? "Forced {0} on {1}." : "Failed to force {0} on {1}.", deviceType,
                          FormatPortAddress(CreatePortPair(madiPortRange, primaryMadiPortDriver)));
      }
    }

    private void ForcePort(int portRangeNumber, int portNumber, [NotNull] string deviceType)
    {
      var madiPort = GetMadiPort(portRangeNumber, portNumber);
      if (madiPort is null)
      {
        return;
      }
      var deviceSetting = GetDeviceSettings(deviceType);
      if (deviceSetting is null)
      {
        return;
      }
      // The name shows the numbers exactly as the user typed them; for example, range 2 and port 5
      // print "2.5".
      var portName = string.Format("{0}.{1}", portRangeNumber, portNumber);
      var forced = DeviceManager.ForceDevice(deviceSetting, madiPort.GlobalIndex);
      Console.WriteLine(forced ? "Forced {0} on {1}." : "Failed to force {0} on {1}.", deviceType, portName);
    }

    private void RegisterReference([NotNull] string deviceType)
    {
      var clientLayout = new ClientLayout();
      clientLayout.owner = this;
      clientLayout.deviceSettings = GetDeviceSettings(deviceType);
      if (clientLayout.deviceSettings is null)
      {
        return;
      }
      var madiPortRangeDrivers = DeviceManager.MadiPortRangeDrivers;
      Func<MadiPortRangeDriver, IEnumerable<PrimaryMadiPortDriver>> portsSelector = GetPortDrivers;
      Func<MadiPortRangeDriver, PrimaryMadiPortDriver, PluginResolver<MadiPortRangeDriver, PrimaryMadiPortDriver>> pairSelector = CreatePortPair;
      Func<PluginResolver<MadiPortRangeDriver, PrimaryMadiPortDriver>, string> formatter = FormatPortAddress;
      // The query is lazy, so ForceDevice runs inside SearchDevice only as the foreach below
      // enumerates it. Each port is forced while it is being checked, and Where keeps just the
      // ports where forcing returned false. Without the loop, nothing would be forced.
      var failedPorts = madiPortRangeDrivers.SelectMany(portsSelector, pairSelector)
                                            .Where(clientLayout.SearchDevice)
                                            .Select(formatter);
      foreach (var portName in failedPorts)
      {
        Console.WriteLine("Failed to force device on {0}.", portName);
      }
    }

    [NotNull]
    private static IEnumerable<PrimaryMadiPortDriver> GetPortDrivers([NotNull] MadiPortRangeDriver portRange)
    {
      return portRange.PrimaryMadiPortDrivers;
    }

    private static PluginResolver<MadiPortRangeDriver, PrimaryMadiPortDriver> CreatePortPair([NotNull] MadiPortRangeDriver portRange,
                                                                                             PrimaryMadiPortDriver port)
    {
      return new PluginResolver<MadiPortRangeDriver, PrimaryMadiPortDriver>(portRange, port);
    }

    [NotNull]
    private static string FormatPortAddress(PluginResolver<MadiPortRangeDriver, PrimaryMadiPortDriver> portPair)
    {
      // Adds 1 to both indices; for example, a range GlobalIndex of 0 and a port IndexOnHost of 2
      // give "1.3".
      return string.Format("{0}.{1}", portPair.portRange.GlobalIndex + 1, portPair.port.IndexOnHost + 1);
    }

    #endregion
    /// <summary>
    /// Carries the settings and the owning command into the Where predicate, so SearchDevice can
    /// reach the owner's DeviceManager. SearchDevice returns true when forcing fails.
    /// </summary>
    sealed class ClientLayout
    {
      public DeviceSettings deviceSettings;

      public GroupProvider owner;

      public bool SearchDevice(PluginResolver<MadiPortRangeDriver, PrimaryMadiPortDriver> portPair)
      {
        return !owner.DeviceManager.ForceDevice(deviceSettings, portPair.port.GlobalIndex);
      }
    }
  }
}
