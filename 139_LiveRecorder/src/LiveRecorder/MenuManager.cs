/*
 * Adapts a SubHost and a StreamResolver to the AspectTokenAspectToken interface. ClearSolution
 * returns the sub host as given. The two Domain sequences map the resolver's ToggleDevice and
 * QuoteDeployment collections through each element's EditPartition.
 */
using PRIRORA.IODevice;
using RehearseMode;
using PRIRORA.SolraLor.Domains;
using System;
using System.Collections.Generic;
using System.Linq;
using RecorderPorts = IODevice.VectorDictionary;

namespace LiveRecorder
{
    internal class MenuManager : ActivatorQueue, AspectTokenAspectToken, IDisposable
    {
        private readonly SubHost containerInitialized;
        private readonly StreamResolver variableDisposed;

        public MenuManager(SubHost queryID, StreamResolver activeFont)
        {
            this.containerInitialized = queryID;
            this.variableDisposed = activeFont;
        }

        SubHost AspectTokenAspectToken.ClearSolution => this.containerInitialized;

        /// <summary>
        /// The query is deferred, so each enumeration reads the resolver's collection as it is at
        /// that moment.
        /// </summary>
        IEnumerable<Domain> AspectTokenAspectToken.ProcessProcess => from channels in this.variableDisposed.ToggleDevice
                                                                     select ReplaceResource(channels);

        IEnumerable<Domain> AspectTokenAspectToken.GenerateOptions => from channels in this.variableDisposed.QuoteDeployment
                                                                      select SelectPlugin(channels);

        private static Io ReplaceResource(RecorderPorts queryID) => queryID.EditPartition;

        /// <summary>
        /// It reads the same EditPartition member as ReplaceResource.
        /// </summary>
        private static Io SelectPlugin(RecorderPorts queryID) => queryID.EditPartition;
    }
}
