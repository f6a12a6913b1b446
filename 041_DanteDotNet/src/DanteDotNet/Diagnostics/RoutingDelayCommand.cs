/*
 * Sets a diagnostic delay, in milliseconds, on the routing threads of the devices made by
 * DeviceFactory. The value is read straight from the command interpreter, not from declared
 * arguments.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class RoutingDelayCommand : Command
    {
        readonly IProvidesBrowser browserProvider;

        /// <summary>
        /// MEF calls this constructor and supplies a shared IProvidesBrowser instance.
        /// </summary>
        [ImportingConstructor]
        RoutingDelayCommand(
            [Import(RequiredCreationPolicy = CreationPolicy.Shared)] IProvidesBrowser browser) 
            => browserProvider = browser;

        public override Cmd Cmd => new Cmd(
            "RoutingDelay",
            "Set Diagnostic Routing Delay in MS.",
            Execute);

        void Execute()
        {
            // The end-of-line check comes first so that a missing value is reported instead of
            // being read as a number.
            if (Singleton<Interp>.Instance.EndOfLine())
            {
                Console.WriteLine("Missing time in ms paramaeter");
                return;
            }

            // A negative value is rejected, as casting it to uint would wrap round.
            Singleton<Interp>.Instance.GetInt(out int msec);
            if (msec < 0)
            {
                Console.WriteLine("Time in ms must not be negative");
                return;
            }
            DeviceFactory.SetDevicesRoutingThreadDiagnosticDelay((uint)msec);
        }
    }
}
