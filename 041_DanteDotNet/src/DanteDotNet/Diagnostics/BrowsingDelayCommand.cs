using System;
using System.ComponentModel.Composition;
using System.Reflection;
using SolteRen;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.UtilsLib;
using Browsing = PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// A command for setting the Browsing Delay diagnostic.
    /// </summary>
    internal sealed class BrowsingDelayCommand : Browsing.Command
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public BrowsingDelayCommand()
        {
        }

        /// <summary>
        /// Returns the Cmd object for this command.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                // The command declares no argument objects; the millisecond value is read straight
                // from the interpreter below.
                return new Cmd("BrowsingDelay",
                           "Set Diagnostic Browsing Delay in MS.",
                                       SetBrowsingDelay);
            }
        }

        private void SetBrowsingDelay()
        {
            // Extract the ms arg
            if (Singleton<Interp>.Instance.EndOfLine())
            {
                // With nothing left on the line, no delay is set.
                Console.WriteLine("Missing time in ms paramaeter");
                return;
            }

            int ms;
            // The parsed int is cast to UInt32 below, so a negative value is refused first.
            Singleton<Interp>.Instance.GetInt(out ms);
            if (ms < 0)
            {
                Console.WriteLine("Time in ms must not be negative");
                return;
            }

            // Set it.
            BrowserProvider.Instance.Browser.SetBrowsingThreadDiagnosticDelay((UInt32)ms);
        }
    }
}
