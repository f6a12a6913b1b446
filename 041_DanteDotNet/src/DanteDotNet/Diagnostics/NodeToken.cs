/*
 * Implements the "Devices" console command, which prints information about routing devices. Run
 * first gathers the devices through HideTemplate, which can narrow them with the optional name
 * filter and always sorts them. It then checks each detail switch in a fixed order and calls the
 * matching printer for every switch present, so several reports can come out of one invocation.
 * The verbose flag goes to every printer, and the zero flag only to the stale and change printers.
 * When no detail switch is given, the summary table from BookmarkList is printed instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
   internal sealed class NodeToken : Command
   {
      /// <summary>
      /// Optional value read by HideTemplate; when omitted, every routing device is listed.
      /// </summary>
      private static readonly Argument nameArg = new OptionalArgument("name", "Partial name filter.");
      private static readonly Argument txArg = new SwitchArgument('t', "TX", "Print information about the device's TX channels.");
      private static readonly Argument rxArg = new SwitchArgument('r', "RX", "Print information about the device's RX channels.");

      private static readonly Argument connectionsArg = new SwitchArgument('c', "connections",
                                                                           "Print information about the device's "  +
                                                                           "network connections to the local host " +
                                                                           "and its adapters.");

      private static readonly Argument sampleRateArg = new SwitchArgument('s', "samplerate",
                                                                          "Print information about each device's " +
                                                                          "sample rate status.");

      private static readonly Argument manufacturerArg = new SwitchArgument('m', "manf",
                                                                            "Print information about each device's " +
                                                                            "manufacturer versions status.");

      private static readonly Argument vlanArg = new SwitchArgument('l', "vlan",
                                                                    "Print information about each device's " +
                                                                    "switch VLAN configuration.");

      private static readonly Argument verboseArg = new SwitchArgument('v', "verbose",
                                                                       "Print verbose information instead of " +
                                                                       "summaries.");

      private static readonly Argument queryArg = new SwitchArgument('q', "query",
                                                                     "Print Query-Status information for each " +
                                                                     "device.");

      private static readonly Argument staleArg = new SwitchArgument('a', "stale",
                                                                     "Print mark stale information for each " +
                                                                     "device.");

      private static readonly Argument changeArg = new SwitchArgument('h', "change",
                                                                      "Print change flag information for each " +
                                                                      "device.");

      private static readonly Argument preferredMasterArg = new SwitchArgument('p', "preferred",
                                                                               "Preferred Master setting for each device.");

      private static readonly Argument syncExternalArg = new SwitchArgument('e', "syncext",
                                                                            "Sync To External setting for each device.");

      /// <summary>
      /// Only the stale and change printers receive this flag; it has no effect on the other
      /// reports or on the summary table.
      /// </summary>
      private static readonly Argument zeroArg = new SwitchArgument('z', "zero",
                                                                    "Zero (reset) specified information for " +
                                                                    "each device.");

      /// <summary>
      /// Expression-bodied, so each read builds a new Cmd around the shared static Argument
      /// instances. The array order is the order the arguments are declared to the command
      /// interpreter.
      /// </summary>
      public override Cmd Cmd =>
         new Cmd("Devices",
                 "Print information about all devices to which connections have been opened.",
                 Run,
                 new Argument[]
                 {
                    nameArg,
                    txArg,
                    rxArg,
                    connectionsArg,
                    sampleRateArg,
                    manufacturerArg,
                    vlanArg,
                    verboseArg,
                    queryArg,
                    staleArg,
                    changeArg,
                    preferredMasterArg,
                    syncExternalArg,
                    zeroArg
                 });

      public NodeToken() : base() {}

      /// <summary>
      /// Switch handlers below are independent if blocks rather than else-if. With -t and -r both
      /// given, the TX report prints first and then the RX report, and the summary table is
      /// skipped.
      /// </summary>
      private void Run(UserArgumentValues args)
      {
         // The device array is fetched and filtered once, and every printer below receives the
         // same snapshot.
         RoutingDevice[] devices = HideTemplate(args);
         // An empty result, either no devices at all or none matching the name filter, ends the
         // command after this message, so no printer is called.
         if (devices.Length == 0)
         {
            Console.WriteLine("No devices.");
            return;
         }

         Console.WriteLine("Number of devices: " + devices.Length.ToString());
         Console.WriteLine();

         // Set by any detail switch that printed; it decides whether the default summary table is
         // printed at the end.
         bool isFinished = false;
         // Looked up once and passed to every printer and to the summary table.
         bool showVerbose = args.ArgumentIsPresent(verboseArg.Name);
         // Read up front but only forwarded to the stale and change printers.
         bool zero = args.ArgumentIsPresent(zeroArg.Name);

         if (args.ArgumentIsPresent(txArg.Name))
         {
            TxChannelsPrinter.Print(devices, showVerbose);
            isFinished = true;
         }

         if (args.ArgumentIsPresent(rxArg.Name))
         {
            RxChannelsPrinter.Print(devices, showVerbose);
            isFinished = true;
         }

         if (args.ArgumentIsPresent(connectionsArg.Name))
         {
            DeviceConnectionsPrinter.Print(devices, showVerbose);
            isFinished = true;
         }

         if (args.ArgumentIsPresent(sampleRateArg.Name))
         {
            RegistryHelper.ShowNetwork(devices, showVerbose);
            isFinished = true;
         }

         if (args.ArgumentIsPresent(manufacturerArg.Name))
         {
            ActivatorLoader.AttachWindow(devices, showVerbose);
            isFinished = true;
         }

         if (args.ArgumentIsPresent(vlanArg.Name))
         {
            PageEventArgs.ReplacePage(devices, showVerbose);
            isFinished = true;
         }

         if (args.ArgumentIsPresent(queryArg.Name))
         {
            MethodInvoker.ReplacePage(devices, showVerbose);
            isFinished = true;
         }

         if (args.ArgumentIsPresent(staleArg.Name))
         {
            FileTable.RegisterTreeNode(devices, showVerbose, zero);
            isFinished = true;
         }

         if (args.ArgumentIsPresent(changeArg.Name))
         {
            AssistantHelper.ReplacePage(devices, showVerbose, zero);
            isFinished = true;
         }

         if (args.ArgumentIsPresent(preferredMasterArg.Name))
         {
            LineTable.ReplacePage(devices, showVerbose);
            isFinished = true;
         }

         if (args.ArgumentIsPresent(syncExternalArg.Name))
         {
            PageLoader.ReplacePage(devices, showVerbose);
            isFinished = true;
         }

         // The summary table is only the fallback when no detail switch was present; the verbose
         // and zero switches alone do not count as detail switches.
         if (isFinished) return;

         BookmarkList.RegisterTreeNode(devices, showVerbose);
      }

      /// <summary>
      /// Public and static, so other code can get the same filtered and sorted device list from
      /// parsed arguments. The name filter is a case-insensitive substring test against both
      /// Names.Name and Names.ActualName, and a device matches if either contains it. For example,
      /// "mix" matches a device named "Mixer-01". The result is ordered by Names.ToString() using
      /// NaturalSortComparer.Ascending.
      /// </summary>
      public static RoutingDevice[] HideTemplate(UserArgumentValues args)
      {
         IEnumerable<RoutingDevice> devices = RoutingDevice.GetAllRoutingDevices().AsEnumerable();

         String namePart;
         // GetValueForArgument returns false when the name argument was not supplied, and then the
         // sequence stays unfiltered.
         if (args.GetValueForArgument(nameArg.Name, out namePart))
         {
            // String.IndexOf with an empty string returns 0, so an empty name filter matches every
            // device. Where is deferred, so the filter only runs when the ordered sequence is
            // materialized below.
            devices = devices.Where(d => d.Names.Name      .IndexOf(namePart, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                         d.Names.ActualName.IndexOf(namePart, StringComparison.OrdinalIgnoreCase) >= 0);
         }

         // ToArray runs the filter and sort exactly once and fixes the result. Run can then use
         // Length and hand the same array to several printers without enumerating the devices
         // again.
         return devices.OrderBy(i => i.Names.ToString(),
                                NaturalSortComparer.Ascending)
                       .ToArray();
      }
   }
}
