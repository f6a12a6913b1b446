/*
 * Defines the console diagnostic commands that inspect and steer device browsing: a diagnostic
 * delay, a filtered device listing, a rediscovery request and an activity summary. Each command
 * builds a fresh Cmd on every read of its property, which binds a command name and help text to a
 * private handler. Handlers reach the shared browser through BrowserProvider.Instance.Browser.
 * They read their input either from UserArgumentValues or, for the delay, straight from the shared
 * interpreter. The device listing stacks deferred LINQ filters on one sequence and runs them once
 * when it prints.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using SolteRen.Browsing;
using PRIRORA.UtilsLib;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;
using Command = PRIRORA.DanteDotNet.Diagnostics.Browsing.Command;

namespace PRIRORA.DanteDotNet.Diagnostics
{
   class BrowsingDelayCommand : Command
   {
      /// <summary>
      /// The handler takes no argument list, so its delay value is pulled from the shared
      /// interpreter after the command name has been consumed.
      /// </summary>
      public override Cmd Cmd
      {
         get { return new Cmd("BrowsingDelay", "Set Diagnostic Browsing Delay in MS.", BrowsingDelay); }
      }

      void BrowsingDelay()
      {
         // EndOfLine being true means nothing follows the command name, so no delay was supplied
         // and the browser is left untouched.
         if (Singleton<Interp>.Instance.EndOfLine())
         {
            Console.WriteLine("Missing time in ms paramaeter");
            return;
         }

         int delayMs;
         Singleton<Interp>.Instance.GetInt(out delayMs);
         if (delayMs < 0)
         {
            Console.WriteLine("Time in ms must not be negative");
            return;
         }

         // Negative values were rejected above, so the cast to uint keeps the number unchanged;
         // for example, 250 stays 250 ms.
         BrowserProvider.Instance.Browser.SetBrowsingThreadDiagnosticDelay((uint)delayMs);
      }
   }

   class DevicesCommand : Command
   {
      const string Name = "name";
      const string DeviceIdArg = "deviceId";
      const string AllArg = "all";
      const string VerboseArg = "verbose";
      const string InvalidatedArg = "invalidated";

      public override Cmd Cmd
      {
         get
         {
            // One optional positional name filter, a -d switch that carries a value, and three
            // plain flags (-a, -v, -i).
            return new Cmd("Devices", "Print information about devices discovered on the Dante network", ListDevices,
                           new OptionalArgument(Name, "Partial or whole device name to filter by (case insensitive)."),
                           new SwitchValueArgument('d', DeviceIdArg, "Partial or whole device ID to filter by (case insensitive on hex characters)."),
                           new SwitchArgument('a', AllArg, "All devices (not just Dante-enabled)."),
                           new SwitchArgument('v', VerboseArg, "Display verbose information about devices."),
                           new SwitchArgument('i', InvalidatedArg, "Invalidated devices, i.e. once valid but since reported missing by the browser."));
         }
      }

      void ListDevices(UserArgumentValues args)
      {
         var browser = BrowserProvider.Instance.Browser;
         IEnumerable<Device> devicesEnumerable;
         // The -i switch replaces the source set instead of adding to it, so valid and invalidated
         // devices never appear in the same listing.
         if (args.ArgumentIsPresent(InvalidatedArg))
         {
            Console.WriteLine("Filtering by invalidation status.");
            devicesEnumerable = browser.AllInvalidatedDevices;
         }
         else
         {
            devicesEnumerable = browser.AllValidDevices;
         }

         string deviceName;
         if (args.GetValueForArgument(Name, out deviceName))
         {
            // Both sides are lowered, so the match ignores case; for example, "Amp" becomes "amp"
            // and matches a device named "Stage-AMP-1".
            deviceName = deviceName.ToLower();
            Console.WriteLine("Filtering by device name \"{0}\".", deviceName);
            devicesEnumerable = devicesEnumerable.Where(x => x.Name.ToLower().Contains(deviceName));
         }

         string deviceId;
         if (args.GetValueForArgument(DeviceIdArg, out deviceId))
         {
            deviceId = deviceId.ToLower();
            Console.WriteLine("Filtering by partial device ID \"{0}\".", deviceId);
            // A device whose ID cannot be read yields null through ?., and "== true" turns that
            // null into false, so the device is dropped instead of throwing.
            devicesEnumerable = devicesEnumerable.Where(x => x.SafelyGetDeviceId()?.ToString().ToLower().Contains(deviceId) == true);
         }

         if (!args.ArgumentIsPresent(AllArg))
         {
            // Without -a this filter is added last, so all active filters combine as a logical
            // AND.
            devicesEnumerable = devicesEnumerable.Where(x => x.IsDanteEnabled);
         }

         bool showSecondaryLines = args.ArgumentIsPresent(VerboseArg);
         // ToArray runs the whole deferred Where chain once, at this point, before the printer
         // sees the devices.
         DevicesPrinter.PrintDevices(devicesEnumerable.ToArray(), showSecondaryLines);
      }
   }

    class RediscoverCommand : Command
    {
        public override Cmd Cmd
        {
            get { return new Cmd("REDISCover", "Prompts discovery of devices that may have been missed.", Rediscover); }
        }

        void Rediscover()
        {
            // A false return means the request was refused, and only that case prints the failure
            // message.
            if (!BrowserProvider.Instance.Browser.Rediscover())
            {
                Console.WriteLine("Rediscovery failed.");
                return;
            }
            Console.WriteLine("Rediscovery requested.");
        }
    }

    class SummaryCommand : Command
   {
      /// <summary>
      /// Created once in the constructor and reused for every Summary invocation of this command
      /// instance.
      /// </summary>
      private readonly SummaryPrinter _printer;

      internal SummaryCommand()
      {
         _printer = new SummaryPrinter();
      }

      public override Cmd Cmd
      {
         get { return new Cmd("Summary", "Information about browsing activity.", Print); }
      }

      void Print()
      {
         _printer.PrintSummaryToConsole();
      }
   }
}
