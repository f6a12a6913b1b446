/*
 * Provides a console command that prints the current State of DanteAPI.DomainHandler straight
 * away, without sending a request or waiting for a callback as the other domain commands do.
 */
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet;
    using PRIRORA.DanteDotNet.Diagnostics.Domains;

    /// <summary>
    /// Development-time feature for ad-hoc technical testing.
    /// </summary>
    internal sealed class XmlFileQueue : Command
    {
        public XmlFileQueue() { }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "State",
                    "Show state of domain handler",
                    this.ShowState);
            }
        }

        private void ShowState()
        {
            Console.WriteLine("State is: {0}", DanteAPI.DomainHandler.State);
        }
    }
}
