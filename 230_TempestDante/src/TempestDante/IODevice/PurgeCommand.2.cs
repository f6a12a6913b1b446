/*
 * Defines a "Purge" console command that removes devices through an imported Purger. Run picks the
 * path from the optional device-name argument: with a name it calls PurgeByName, and without one
 * it calls PurgeAllNotOnline. Each path prints one result line to the console.
 */
namespace PRIRORA.TempestDante.IODevice
{

  using System.ComponentModel.Composition;

  using PRIRORA.CmdInterp;
  using PRIRORA.TempestDante.IODevice.Destruction;
  using PRIRORA.TempestDante.IODevice.Diagnostics;

  /// <summary>
  /// Console command to Purge a Dante IO device instance from the <see cref="DanteDevicesHost"/>.
  /// </summary>
  [Export(typeof(IDeviceCommand))]
  internal sealed class PurgeCommand : IDeviceCommand
  {
    public const string fontTokenAndfirstUserData  = @"Purge";
    public const string childFilterAndfirstUserData = @"Removes Dante devices that aren't online from the local system.";

    /// <summary>
    /// The Purger is filled in by composition import, so it stays null until composition has run.
    /// </summary>
    [Import]
    private Purger                  purger = default(Purger);

    public static readonly OptionalArgument queryInstanceAndfirstUserData = new OptionalArgument
    (
      @"deviceName",
      @"Optional name of a device, which may be full or partial.",
      new object[0]
    );

    public CmdBase BuildCmd()
    {
      return new Cmd(fontTokenAndfirstUserData, childFilterAndfirstUserData, Run, queryInstanceAndfirstUserData);
    }

    private void Run(UserArgumentValues arguments)
    {
      string deviceName;
      if (arguments.GetValueForArgument(queryInstanceAndfirstUserData.Name, out deviceName))
      {
        PurgeByName(deviceName);
        return;
      }

      PurgeAllNotOnline();
    }

    private void PurgeByName(string deviceName)
    {
      string path;
      // A zero count means nothing was purged, and the returned path is then not printed.
      uint count = purger.PurgeDevicesByName(deviceName, out path);
      if (count == 0)
      {
        System.Console.WriteLine(@"Failed to purge ""{0}"" from the system.", deviceName);
        return;
      }

      System.Console.WriteLine("Purged {0}.", path);
    }

    private void PurgeAllNotOnline()
    {
      int count = purger.PurgeAllDevicesNotOnline();
      if (count == 0)
      {
        System.Console.WriteLine(@"No devices could be purged at the present time.");
        return;
      }

      // The suffix adds plural only above one: 1 prints "Purged 1 device.", 3 prints "Purged 3
      // devices."
      System.Console.WriteLine(@"Purged {0} device{1}.", count, count > 1 ? "s" : string.Empty);
    }
  }
}
