/*
 * A MEF bootstrap component whose importing constructor traces its own construction and then
 * builds and opens every imported service descriptor, in enumeration order.
 */
using PRIRORA.SolraLor;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib.Platform.Composition;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ServiceModel;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class LineServiceActivityQueue : IDisposable, IServerBootstrapComponent
    {
        /// <summary>
        /// Constructor imports are resolved first, so the shared queue, and its static Instance,
        /// exist before any service opens.
        /// </summary>
        [ImportingConstructor()]
        LineServiceActivityQueue(DatabaseContextActivityQueue queryHeader, [ImportMany()]IEnumerable<IDescribesService> currentKeywords)
        {
            this.TraceConstruction();

            foreach (var masterRecord in currentKeywords)
            {
                // An exception here stops the loop and fails this part's construction.
                masterRecord.BuildAndOpenManagedService();
            }
        }
        public void TraceConstruction() { this.TraceConstructionExtension(); }
        public void Dispose() { ChangePlugin(true); }

        private void ChangePlugin(bool queryHeader){}
    }


}
