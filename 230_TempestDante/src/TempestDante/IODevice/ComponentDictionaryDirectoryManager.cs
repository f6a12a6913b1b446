/*
 * Exported as a device command that builds a Purge command with an optional device name. With a
 * name, it purges matching devices through the imported Purger and reports the returned name.
 * Without one, it purges every device that isn't online and reports how many were removed.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice.Destruction;
using PRIRORA.TempestDante.IODevice.Diagnostics;

namespace PRIRORA.TempestDante.IODevice
{
  [Export(typeof(IDeviceCommand))]
  internal sealed class ComponentDictionaryDirectoryManager: IDeviceCommand
  {
    public const string PurgeMethodName = "Purge";
    public const string PurgeDescription =  "Removes Dante devices that aren't online from the local system.";

    public ComponentDictionaryDirectoryManager()
    {
    }

    /// <summary>
    /// Filled in by MEF composition after construction, so it can't be used from the constructor.
    /// </summary>
    [Import]
    private Purger _purger;

    public static readonly OptionalArgument DeviceNameArgument = new OptionalArgument
      ("deviceName", "Optional name of a device, which may be full or partial.");

    public CmdBase BuildCmd()
    {
      return new Cmd(ComponentDictionaryDirectoryManager.PurgeMethodName, ComponentDictionaryDirectoryManager.PurgeDescription, new CmdArgsDelegate(this.Purge), ComponentDictionaryDirectoryManager.DeviceNameArgument);
    }

    private void Purge(UserArgumentValues args)
    {
      string deviceName;

      if (args.GetValueForArgument(ComponentDictionaryDirectoryManager.DeviceNameArgument.Name, out deviceName))
      {
        this.PurgeByName(deviceName);
      }
      else
      {
        this.PurgeAllNotOnline();
      }
    }

    private void PurgeByName(string deviceName)
    {
      string savedName;

      // A return of zero counts as failure; any other value reports savedName, the name the purger
      // gives back rather than the text the user typed.
      if (this._purger.PurgeDevicesByName(deviceName, out savedName) == 0U)
      {
        Console.WriteLine("Failed to purge \"{0}\" from the system.", deviceName);
      }
      else
      {
        Console.WriteLine("Purged {0}.", savedName);
      }
    }

    private void PurgeAllNotOnline()
    {
      int devicesPurged = this._purger.PurgeAllDevicesNotOnline();

      if (devicesPurged == 0)
      {
        Console.WriteLine("No devices could be purged at the present time.");
      }
      else
      {
        // The suffix is added only for counts above one, so 1 prints "Purged 1 device." and 3
        // prints "Purged 3 devices.".
        Console.WriteLine("Purged {0} device{1}.", devicesPurged, devicesPurged > 1 ? "s" : string.Empty);
      }
    }
  }
}
