/*
 * Six console diagnostic commands are exported through MEF, and each one builds a Cmd that joins
 * its argument definitions to a private Execute delegate. When a command runs, Execute reads the
 * parsed UserArgumentValues, selects RenraTroDevice instances from
 * DeviceRegistry.Instance.AllDevices, and acts on them. The actions are revalidating state,
 * toggling TX buffering or auto-validation, printing devices or components, and synchronising; the
 * timeout command reads or sets the value held by TxManagerController instead. The classes keep no
 * state of their own, and all results go to the console.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.Diagnostics;
using PRIRORA.WelveZo.Diagnostics;
using PRIRORA.UtilsLib;

namespace WelveZo.Device.Diagnostics
{
  #region Export

  /// <summary>
  /// The Export attribute lets MEF composition discover this class as a Command; the argument-name
  /// constants are the keys Execute uses to read values back, so each must match the name given
  /// when the Cmd is built.
  /// </summary>
  [Export(typeof(PRIRORA.WelveZo.Diagnostics.Command))]
  internal sealed class RevalidateCommand : PRIRORA.WelveZo.Diagnostics.Command
  {
    private const string DeviceNameArgument = "device name";

    public RevalidateCommand()
    {
    }

    public override CmdBase BuildCmd
    {
      get {
            return new Cmd("REVALIDATE", "Revalidates device(s) by requesting a bulk status update.", new CmdArgsDelegate(Execute), new OptionalArgument(DeviceNameArgument, "Device name fragment to filter results by (case insensitive)."));
        }
    }

    private void Execute(UserArgumentValues args)
    {
      // OfType skips registry entries that are not RenraTroDevice, so other device kinds are never
      // revalidated.
      IEnumerable<RenraTroDevice> devices = DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>();

      string nameFragment;

      if (args.GetValueForArgument(DeviceNameArgument, out nameFragment))
      {
        // Ordinal case-insensitive substring match, e.g. fragment "amp" matches "StageAmp1"; an
        // empty fragment matches every name because IndexOf returns 0 for it. ToArray takes a
        // snapshot of the filtered set.
        devices = devices.Where(device => device.Name.IndexOf(nameFragment, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
      }

      foreach (var device in devices)
      {
        device.TraceSource.TraceEvent(TraceEventType.Warning, 0,          "Revalidating via command line.");

        Console.WriteLine("Revalidating {0}.", device);

        var state = device.State;

        // Validate is attempted only after Invalidate succeeds; because of the else-if, a failed
        // invalidation skips validation and reports just that first failure.
        if(!state.Invalidate())
        {
          Console.WriteLine("Failed to invalidate {0}.", device);
        }
        else if(!state.Validate(false))
        {
          Console.WriteLine("Failed to validate {0}.",   device);
        }
      }
    }
  }

  [Export(typeof(PRIRORA.WelveZo.Diagnostics.Command))]
  internal sealed class BufferTxCommand : PRIRORA.WelveZo.Diagnostics.Command
  {
    private const string DeviceArgument      = "device";
    private const string StateArgument       = "state";

    public override CmdBase BuildCmd
    {
      get {
            return new Cmd("BUFFERTX", "Configures TX buffering on PRIRORA ConMon devices.", new CmdArgsDelegate(Execute), new MandatoryArgument(DeviceArgument, "Exact name (case-sensitive) of the device to configure."), new MandatoryArgument(StateArgument, "Boolean state to be applied: true starts TX buffering; false stops buffering and causes all buffered data to be transmitted."));
        }
    }

    private void Execute(UserArgumentValues args)
    {
      string deviceName;

      // Returns without touching any device or printing anything itself when either mandatory
      // value cannot be obtained.
      if(!args.GetValueForArgument(DeviceArgument, out deviceName))
      {
        return;
      }

      bool          state;

      if(!args.GetBoolValueForArgument(StateArgument, out state))
      {
        return;
      }

      // string.Equals is an ordinal, case-sensitive comparison, so "Amp1" will not match "amp1";
      // if several devices share the exact name, every one of them is configured.
      var devices = DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>().Where(device => string.Equals(device.Name, deviceName)).ToArray();

      if(devices.Length == 0)
      {
        Console.WriteLine("Failed to resolve \"{0}\" to a device.", deviceName);

        return;
      }

      foreach(var device in devices)
      {
        var txBuffer  = device.TxBuffer;

        // The command instance itself is passed to both StartBuffering and StopBuffering, so the
        // same object is handed over when stopping as when starting.
        bool          success = state ? txBuffer.StartBuffering(this) : txBuffer.StopBuffering(this);

        Console.WriteLine("{0} set TX buffering state to {1} for {2}.", success ? "Successfully " : "Failed to ", state, device);
      }
    }
  }

  [Export(typeof(PRIRORA.WelveZo.Diagnostics.Command))]
  internal sealed class DevicesCommand : PRIRORA.WelveZo.Diagnostics.Command
  {
    private const string DeviceNameArgument          = "device name";
    private const string ChannelArgument             = "number";
    private const string OfflinePendingSwitch        = "offline pending";
    private const string ContractuallyValidSwitch    = "contractually valid";
    private const string UnsynchronisedSwitch        = "unsync'd";
    private const string VerboseSwitch               = "verbose";
    private const string ComponentsSwitch            = "components";
    private const string AllComponents               = "*";

    public DevicesCommand()
    {
    }

    public override CmdBase BuildCmd
    {
      get { return new Cmd("Devices", "Print information about all known devices that implement PRIRORA ConMon Protocol.", new CmdArgsDelegate(Execute), new OptionalArgument(DeviceNameArgument, "Optional device name fragment to filter results by (case insensitive)."), new OptionalArgument(ChannelArgument,  "Optional channel number/index to filter by."), new SwitchValueArgument('c', ComponentsSwitch, "Print information about components of devices rather than devices themselves by specifying a component ID fragment; use {0} to print all components.", AllComponents), new SwitchArgument('o', OfflinePendingSwitch, "Filters by device components that have offline pending states."), new SwitchArgument('t', ContractuallyValidSwitch, "Filters by device components that are included in the resolved contract."), new SwitchArgument('u', UnsynchronisedSwitch, "Filters by device components for which the state is not sync'd."), new SwitchArgument('v', VerboseSwitch, "Print verbose information instead of summaries."));
      }
    }

    private void Execute(UserArgumentValues args)
    {
      IEnumerable<RenraTroDevice> devices = DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>();

      string nameFragment;

      if(args.GetValueForArgument(DeviceNameArgument, out nameFragment))
      {
        devices = devices.Where(device => device.Name.IndexOf(nameFragment, StringComparison.OrdinalIgnoreCase) >= 0).ToArray();
      }

      string query;

      // A value for the components switch takes over the whole command: components are printed and
      // the device summary is skipped. The -o, -t, -u switches and the channel argument are read
      // only on this path.
      if(args.GetValueForArgument(ComponentsSwitch, out query))
      {
        PrintComponents(devices, args, query);

        return;
      }

      // Devices are ordered by name with NaturalSortComparer.Ascending, and the verbose switch
      // selects detailed output over summaries.
      DevicesPrinter.Print(devices.OrderBy(device => device.Name, NaturalSortComparer.Ascending), args.ArgumentIsPresent(VerboseSwitch));
    }

    private static void PrintComponents(IEnumerable<RenraTroDevice> devices,          UserArgumentValues options, string query)
    {
      int channel;

      // Despite its name, this flag comes from the verbose switch and is passed to
      // DeviceComponentsPrinter, so -v controls how much detail is printed for each component.
      bool filterByState  = options.ArgumentIsPresent(VerboseSwitch);
      // channel is used only when this returns true; otherwise every channel is included.
      bool filterByChannel    = options.GetInt32ValueForArgument(ChannelArgument, out channel);

      bool offlinePending     = options.ArgumentIsPresent(OfflinePendingSwitch);
      bool contractuallyValid = options.ArgumentIsPresent(ContractuallyValidSwitch);
      bool unsynchronised     = options.ArgumentIsPresent(UnsynchronisedSwitch);

      foreach(var device in devices)
      {
        string name = device.Name;

        var components = device.ComponentLookup.ComponentsById;

        IEnumerable<RenraTroDeviceComponent> queryEntry;

        // The channel filter compares the Channel field of each ComponentsById key, not a property
        // of the component value.
        queryEntry = filterByChannel
          ? components.Where(entry => entry.Key.Channel == channel).Select(entry => entry.Value)
          : components.Values;

         var results = queryEntry.ToArray();

        if(query != AllComponents)
        {
          // Both sides are lowercased, making this a case-insensitive substring match on the
          // ParameterId's string form; the literal "*" skips the filter entirely.
          results = results.Where(component => component.Id.ParameterId.ToString().ToLower().Contains(query.ToLower())).ToArray();
        }

        // This message appears only when the id and channel filters leave nothing; a device whose
        // components are all removed by the state switches is skipped silently below.
        if(results.Length == 0)
        {
          Console.WriteLine("Device \"{0}\" has no components as specified.\n", name);

          continue;
        }

        // The three switches combine as AND, and each absent switch lets every component through.
        // For example, -o with -u keeps only components that have an offline requested state and
        // are not synchronised.
        var componentsToShow = results.Where(component => !offlinePending || component.HasOfflineRequestedState).Where(component => !contractuallyValid || component.IsContractuallyValid)
          .Where(component => !unsynchronised || !component.StateIsSynchronised).ToArray();

        if (componentsToShow.Length == 0)
        {
          continue;
        }

        // The cast to object lets ?? pick between the Context value and a string, so a null
        // context prints "no context".
        Console.WriteLine("Components of {0} ({1}):\n", name, (object)device.Context ?? "no context");

        DeviceComponentsPrinter.Print(componentsToShow, filterByState);
      }
    }
  }

  [Export(typeof(PRIRORA.WelveZo.Diagnostics.Command))]
  internal sealed class AutoValidateCommand : PRIRORA.WelveZo.Diagnostics.Command
  {
    private const string DeviceArgument = "device";
    private const string StateArgument  = "state";

    public AutoValidateCommand()
    {
    }

    public override CmdBase BuildCmd
    {
      get {
            return new Cmd("AutoVALidate", "Auto Validate PRIRORA ConMon devices after sending buffered messages.", new CmdArgsDelegate(Execute), new MandatoryArgument(StateArgument,     "Boolean state to be applied: true starts auto-validation; false stops auto-validation."), new OptionalArgument(DeviceArgument,   "Part name (case-insensitive) of the device to configure. (Otherwise applied to ALL devices)"));
        }
    }

    private void Execute(UserArgumentValues args)
    {
      string nameFragment;

      string deviceName = null;

      nameFragment = null;

      // The name is lowercased here and each device name is lowercased in the query below, giving
      // a case-insensitive substring match.
      if(args.ArgumentIsPresent(DeviceArgument)
        &&       args.GetValueForArgument(DeviceArgument,      out deviceName))
      {
        nameFragment = deviceName.ToLower();
      }

      bool          state;

      // The state is checked after the name is read, and a missing or unparsable state returns
      // before any device is changed.
      if(!args.GetBoolValueForArgument(StateArgument, out state))
      {
        return;
      }

      RenraTroDevice[] devices;

      // With no name given, the state is applied to every RenraTroDevice; if the registry holds
      // none, the loop simply does nothing and no failure is printed.
      if(nameFragment != null)
      {
        devices = DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>().Where(device => device.Name.ToLower().Contains(nameFragment)).ToArray();

        if(devices.Length == 0)
        {
          Console.WriteLine("Failed to resolve \"{0}\" to a device.", deviceName);

          return;
        }
      }
      else
      {
        devices = DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>().       ToArray();
      }

      foreach(var device in devices)
      {
        // Auto-validation is set on each device's TxBuffer, while the timeout it uses is set
        // globally through TxManagerController by AutoValidateTimeoutCommand.
        device.TxBuffer.SetAutoValidateDevice(state);

        Console.WriteLine("Set Auto Validation state to {0} for {1}.", state, device);
      }
    }
  }

  [Export(typeof(PRIRORA.WelveZo.Diagnostics.Command))]
  internal sealed class SyncCommand : PRIRORA.WelveZo.Diagnostics.Command
  {
    private const string DeviceNameArgument = "deviceName";

    public override CmdBase BuildCmd
    {
      get {
            return new Cmd("SYNC", "Attempts to synchronise devices by pushing out any unsynchronised parameter states.", new CmdArgsDelegate(Execute), new OptionalArgument(DeviceNameArgument,   "Full or partial name of the device(s) to be synchronised; omit to target all known devices."));
        }
    }

    private void Execute(UserArgumentValues args)
    {
      Synchronise(ResolveDevices(args));
    }

    private IEnumerable<RenraTroDevice> ResolveDevices(UserArgumentValues args)
    {
      IEnumerable<RenraTroDevice> devices = DeviceRegistry.Instance.AllDevices.OfType<RenraTroDevice>();

      string nameFragment;

      if(args.GetValueForArgument(DeviceNameArgument, out nameFragment))
      {
        // Unlike the other commands, Contains here is an ordinal, case-sensitive match. The query
        // stays lazy and is evaluated only when Synchronise enumerates it.
        devices = devices.Where(device => device.Name.Contains(nameFragment));
      }

      return devices;
    }

    private static void Synchronise(IEnumerable<RenraTroDevice> devices)
    {
      // Only devices whose Synchroniser reports unsynchronised are targeted. ToArray reads
      // IsSynchronised for all of them before any synchronisation starts, so the set does not
      // change as devices are synchronised.
      var devicesToSynchronise = devices.Where(device => !device.Synchroniser.IsSynchronised).ToArray();

      if(devicesToSynchronise.Length == 0)
      {
        Console.WriteLine("No devices to synchronise.");

        return;
      }

      foreach(var device in devicesToSynchronise)
      {
        device.TraceSource.TraceEvent(TraceEventType.Warning, 0, "Synchronising via command line.");

        // Both name and context are included so that devices sharing a name can be told apart in
        // the console messages.
        string name = string.Format("{0} ({1})", device.Name, device.Context);

        Console.WriteLine("Synchronising {0}.", name);

        // A failed Synchronise is reported, and the loop continues with the remaining devices.
        if(!device.Synchroniser.Synchronise())
        {
          Console.WriteLine("Failed to synchronise {0}.", name);
        }
      }
    }
  }

  [Export(typeof(PRIRORA.WelveZo.Diagnostics.Command))]
  internal sealed class AutoValidateTimeoutCommand : PRIRORA.WelveZo.Diagnostics.Command
  {
    private const string TimeoutArgument  = "timeout";

    public override  CmdBase BuildCmd
    {
      get {
            return new Cmd("AutoVALidateTimeout", "Timeout for PRIRORA ConMon device Auto Validation.", new CmdArgsDelegate(Execute), new OptionalArgument(TimeoutArgument,  "New timeout value in milliseconds. (Otherwise, will display current value"));
        }
    }

    private void Execute(UserArgumentValues args)
    {
      uint timeoutMs;

      // When a uint value is obtained, it replaces the timeout and is echoed back. Otherwise,
      // including when the argument is omitted, the current timeout is read and printed without
      // any change.
      if(args.GetUInt32ValueForArgument(TimeoutArgument, out timeoutMs))
      {
        TxManagerController.SetAutoValidateTimeout(timeoutMs);

        Console.WriteLine("Set Auto Validation Timeout to {0} ms.", timeoutMs);
      }
      else
      {
      	uint timeout = TxManagerController.GetAutoValidateTimeout();

        Console.WriteLine("Current Auto Validation Timeout: {0} ms.", timeout);
      }
    }
  }

  #endregion
}
