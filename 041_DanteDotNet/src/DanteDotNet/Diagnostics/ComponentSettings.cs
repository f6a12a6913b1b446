using System;
using SolteRen.Domains;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Domains;
using PRIRORA.DanteDotNet.Domains;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    ///     Disconnect from the network registered domain manager
    /// </summary>
    internal sealed class ComponentSettings : Command
    {
        #region Constructors

        public ComponentSettings()
        {
        }

        #endregion Constructors

        public override Cmd Cmd
        {
            get { return new Cmd("Disconnect", "Terminate a connection to the domain manager", PublishLine); }
        }

        #region Async Request

        /// <summary>
        ///     Asynchronously request a disconnect from domain manager
        /// </summary>
        private void PublishLine()
        {
            // Uses the shared DanteAPI.DomainHandler; nothing is printed until the callback runs.
            var instance = DanteAPI.DomainHandler;
            var outputCollection = new DomainHandlerRequest { Callback = RebuildServer };
            instance.RequestDisconnect(outputCollection);
        }

        /// <summary>
        ///     Handle response to disconnect request
        /// </summary>
        /// <param name="outputCollection">Completed disconnect request</param>
        private void RebuildServer(DomainHandlerRequest outputCollection)
        {
            // The request object itself is formatted into the message, so the output depends on
            // its ToString.
            Console.WriteLine(@"Request ({0}) {1}", outputCollection, outputCollection.WasSuccessful ? "succeeded" : "failed");
        }

        #endregion Async Request
    }
}
