/*
 * Asks the shared browser to rediscover devices it may have missed. The command prints whether the
 * browser accepted the request.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    sealed class RediscoverCommand : Command
    {
        readonly PRIRORA.DanteDotNet.Browsing.IProvidesBrowser browserProvider;

        /// <summary>
        /// The Shared policy makes this command use the same browser provider instance as the other
        /// shared importers.
        /// </summary>
        [ImportingConstructor]
        RediscoverCommand([Import(RequiredCreationPolicy = CreationPolicy.Shared)]PRIRORA.DanteDotNet.Browsing.IProvidesBrowser browserProvider)
        {
            this.browserProvider = browserProvider;
        }

        #region ICommand
        public override PRIRORA.CmdInterp.Cmd Cmd
        {
            get
            {
                Cmd ret = new Cmd("REDISCover", "Prompts discovery of devices that may have been missed.",
                                  Rediscover);
                return ret;
            }
        }
        #endregion

        private void Rediscover()
        {
            // A false return from Rediscover prints a failure and stops. True only means that
            // rediscovery was requested.
            if (!browserProvider.Browser.Rediscover())
            {
                Console.WriteLine("Rediscovery failed.");
                return;
            }

            Console.WriteLine("Rediscovery requested.");
        }
    }
}
