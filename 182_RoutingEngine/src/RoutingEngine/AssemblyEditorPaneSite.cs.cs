using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Intended as a base routing assigner type.
    /// </summary>
    internal abstract class AssemblyEditorPaneSite : IDisposable
    {
        private DeploymentStreamPaneSite session;

        /// <summary>
        /// Digests state information and produces autonomous behaviors.
        /// </summary>
        /// <param name="session">
        /// Mandates the specific <see cref="DeploymentStreamPaneSite"/> being
        /// targeted for configuring behaviors at the auto routing source continuum.
        /// </param>
        protected AssemblyEditorPaneSite(DeploymentStreamPaneSite session)
        {
            Session = session;
        }

        public DeploymentStreamPaneSite Session
        {
            get { return session; }
            private set { session = value; }
        }

        protected string AttachContext
        {
            get { return this.GetType().Name; }
        }

        /// <summary>
        /// Invokes <see cref="AttachAssistant(bool)"/> using a false argument.
        /// </summary>
        ~AssemblyEditorPaneSite()
        {
            AttachAssistant(false);
            // Calling SuppressFinalize inside the finalizer has no further effect, because the
            // object is already being finalized.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Invokes <see cref="AttachAssistant(bool)"/> using a true argument.
        /// Essentially, this produces methodology which is able to un-set all
        /// created values that produce behaviors within an expected target.
        /// </summary>
        public void Dispose()
        {
            // Dispose calls SuppressFinalize, so the finalizer does not run again afterwards.
            AttachAssistant(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Un-sets all created values related to an expected target.
        /// This routine is intended to be used at an appropriate dynamic instance
        /// when a discrete type instance 'ceases', or 'breaks', behavior.
        /// </summary>
        /// <param name="disposing">
        /// Applies a value which is specific to the cancellation of behaviors.
        /// </param>
        protected virtual void AttachAssistant(bool disposing)
        {
            // Only explicit disposal clears Session; the finalizer path leaves it set, and a
            // derived override must handle both calls.
            if (disposing) Session = null;
        }

        /// <summary>
        /// Collects values extracted from inspecting an expected target. The collection
        /// of these types is expected to produce a source of an expected service.
        /// </summary>
        /// <param name="items">
        /// Defines an extracted collection of type objects, each type object is expected
        /// to kick off processing for performing routing responsibilities.
        /// </param>
        public abstract void RebuildStore(IEnumerable<object> items);
    }
}
