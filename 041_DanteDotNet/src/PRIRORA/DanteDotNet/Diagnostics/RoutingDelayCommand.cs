/*
 * Defines the RoutingDelay command, which reads a millisecond count directly from the shared
 * Interp command-line parser. It hands that count to DeviceFactory as the routing-thread
 * diagnostic delay for devices. The browser provider comes in as a shared MEF import.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.UtilsLib;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{

    [Export(typeof(Command))]
    internal sealed class RoutingDelayCommand : Command
    {
        private readonly IProvidesBrowser browserProvider;

        [ImportingConstructor]
        private RoutingDelayCommand([Import(RequiredCreationPolicy = CreationPolicy.Shared)]IProvidesBrowser browserProvider)
        {
            this.browserProvider = browserProvider;
        }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "RoutingDelay",
                    "Set Diagnostic Routing Delay in MS.",
                    SetRoutingDelay);
            }
        }

        private void SetRoutingDelay()
        {
            // The value is taken from the interpreter's remaining input rather than from declared
            // arguments, so an empty rest of line has to be checked here first.
            if (Singleton<Interp>.Instance.EndOfLine())
            {
                Console.WriteLine("Missing time in ms paramaeter");
                return;
            }

            int delayMs;
            Singleton<Interp>.Instance.GetInt(out delayMs);
            // A negative input is refused, as the cast to uint would wrap it to a large delay.
            if (delayMs < 0)
            {
                Console.WriteLine("Time in ms must not be negative");
                return;
            }
            // For example, an input of 250 becomes 250u, and 0 passes through unchanged.
            DeviceFactory.SetDevicesRoutingThreadDiagnosticDelay((uint)delayMs);
        }
    }
}
