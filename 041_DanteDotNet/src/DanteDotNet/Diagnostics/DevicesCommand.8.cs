/*
 * Lists devices known to the shared browser and narrows them by command-line switches. It starts
 * from either the valid or the invalidated devices. It then optionally filters by part of the name
 * and part of the device ID. Unless the all switch is given, it keeps only Dante-enabled devices.
 * Each filter is a deferred Where, so the browser's collection is read only when the chain is
 * materialized for the printer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using System.Linq;
using SolteRen.Browsing;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    class DevicesCommand : Command
    {
        /// <summary>
        /// These constants are used both to declare the arguments and to look them up, which keeps
        /// the two in step.
        /// </summary>
        const string nameArgument = "name";
        const string deviceIdArgument = "deviceId";
        const string allArgument = "all";
        const string verboseArgument = "verbose";
        const string invalidatedArgument = "invalidated";

        /// <summary>
        /// This is a field import, so it is set by composition after the constructor runs and is
        /// null inside the constructor.
        /// </summary>
        [Import]
        PRIRORA.DanteDotNet.Browsing.IProvidesBrowser browserProvider;

        public DevicesCommand()
        { }

        #region ICommand
        public override PRIRORA.CmdInterp.Cmd Cmd
        {
            get
            {
                Cmd ret = new Cmd("Devices", "Print information about devices discovered on the Dante network",
                                  PrintDevices,
                                  new OptionalArgument(nameArgument, "Partial or whole device name to filter by (case insensitive)."),
                                  new SwitchValueArgument('d', deviceIdArgument, "Partial or whole device ID to filter by (case insensitive on hex characters)."),
                                  new SwitchArgument('a', allArgument, "All devices (not just Dante-enabled)."),
                                  new SwitchArgument('v', verboseArgument, "Display verbose information about devices."),
                                  new SwitchArgument('i', invalidatedArgument, "Invalidated devices, i.e. once valid but since reported missing by the browser."));
                return ret;
            }
        }
        #endregion

        private void PrintDevices(UserArgumentValues args)
        {
            PRIRORA.DanteDotNet.Browsing.Browser browser = browserProvider.Browser;

            IEnumerable<Device> filtered;
            // The invalidated switch replaces the starting set of devices rather than adding to
            // it.
            if (!args.ArgumentIsPresent(invalidatedArgument))
                filtered = browser.AllValidDevices;
            else
            {
                Console.WriteLine("Filtering by invalidation status.");
                filtered = browser.AllInvalidatedDevices;
            }

            string namePortion;
            // Matching is case-insensitive because both sides are lowered. For example, "MIX"
            // becomes "mix" and matches a device named "Stage-Mixer".
            if (args.GetValueForArgument(nameArgument, out namePortion))
            {
                namePortion = namePortion.ToLower();
                Console.WriteLine("Filtering by device name \"{0}\".", namePortion);
                filtered = filtered.Where(x => x.Name.ToLower().Contains(namePortion));
            }

            string idPortion;
            if (args.GetValueForArgument(deviceIdArgument, out idPortion))
            {
                idPortion = idPortion.ToLower();
                Console.WriteLine("Filtering by partial device ID \"{0}\".", idPortion);
                // When an ID filter is given, a device with no readable ID (null) is dropped
                // instead of failing the query.
                filtered = filtered.Where(x =>
                                          {
                                              var id = x.SafelyGetDeviceId();
                                              return id != null && id.ToString().ToLower().Contains(idPortion);
                                          });
            }

            // Without -a, devices that are not Dante-enabled are removed after the other filters.
            if (!args.ArgumentIsPresent(allArgument))
                filtered = filtered.Where(x => x.IsDanteEnabled);

            bool verbose = args.ArgumentIsPresent(verboseArgument);

            // ToArray runs the whole filter chain once, so the printer receives a fixed snapshot.
            DevicesPrinter.PrintDevices(filtered.ToArray(), verbose);
        }
    }
}
