/*
 * Brings out-of-sync device components back into sync by asking each one to synchronise its state
 * while a buffer coordinator collects outgoing states. The component lookup supplies the
 * components. The coordinator is told to start buffering before the loop and to stop afterwards,
 * with this object as owner, so states produced by the components gather between the two calls.
 * Disposal drops both references.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Device;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Device
{
	sealed class ComponentSynchroniser: TracedDisposable,ISynchronises
	{
        private IBuffersTxComponentStates queueCoordinator;
        private ILooksUpComponents contentManager;

        internal ComponentSynchroniser(ILooksUpComponents contentManager,IBuffersTxComponentStates queueCoordinator)
		{
            this.contentManager = contentManager;
            this.queueCoordinator = queueCoordinator;
 		}
		/// <summary>
		/// Filters on StateIsSynchronised and snapshots the result with ToArray, so each read
		/// reflects the lookup's current contents.
		/// </summary>
		IEnumerable<RenraTroDeviceComponent> UnsynchronisedComponentIds =>
            contentManager.ComponentsById.Values.Where(c => !c.StateIsSynchronised).ToArray ();

        public bool IsSynchronised => !UnsynchronisedComponentIds.Any ();

        /// <summary>
        /// Returns false when nothing needed synchronising, and true after one pass over the
        /// pending components.
        /// </summary>
        public bool Synchronise()
		{
            var components = UnsynchronisedComponentIds.ToArray ();
            if (components.Length == 0)
                return false;
            SynchroniseComponents (components);
            return true;
		}
		void SynchroniseComponents(RenraTroDeviceComponent[] components)
		{
            WriteTrace (TraceEventType.Verbose, "Synchronising {0} unsynchronised components.", components.Length);

            queueCoordinator.StartBuffering (this);
            try
            {
                foreach (var c in components)
                    c.SynchroniseState ();
            }
            finally
            {
                // Sits in finally so buffering stops even if a component throws partway through
                // the loop.
                queueCoordinator.StopBuffering (this);
            }
		}
		protected override void Dispose (bool disposing)
		{
            try
            {
                if(disposing)
                {
                    contentManager = null;
                    queueCoordinator = null;
                }
            }
            finally
            {
                base.Dispose (disposing);
            }
		}
    }
}
