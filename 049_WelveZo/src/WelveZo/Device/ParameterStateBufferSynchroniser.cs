using PRIRORA.WelveZo.Device;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// Ensures PRIRORA ConMon device components have synchronised state; components whose state is not
	/// synchronised are instructed to synchronise it while the state buffer is buffering.
	/// </summary>
	internal sealed class ParameterStateBufferSynchroniser : TracingContexted, ISynchronises
	{
		private ILooksUpComponents componentLookup;
		private IBuffersTxComponentStates stateBuffer;
        internal ParameterStateBufferSynchroniser(ILooksUpComponents componentLookup, IBuffersTxComponentStates stateBuffer)
        {
            this.componentLookup = componentLookup;
            this.stateBuffer = stateBuffer;
        }

		private System.Collections.Generic.IEnumerable<RenraTroDeviceComponent> UnsynchronisedComponents
		{
			get
			{
				// Materialised so each read gives a fixed snapshot of the copied dictionary from
				// ComponentsById.
				return componentLookup.ComponentsById.Values.Where(component => !component.StateIsSynchronised).ToArray();
			}
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="ParameterStateBufferSynchroniser" /> is synchronised.
		/// </summary>
		/// <value>
		///   <c>true</c> if synchronised; otherwise, <c>false</c>.
		/// </value>
		public bool IsSynchronised => !UnsynchronisedComponents.Any();

	    /// <summary>
		/// Synchronises the state of any PRIRORA ConMon device components which are not synchronised.
		/// </summary>
		/// <returns>
		/// <c>true</c> if any PRIRORA ConMon device components were out of sync, <c>false</c> if all PRIRORA ConMon
		/// device component states were synchronised.
		/// </returns>
		public bool Synchronise()
		{
			var unsynchronisedComponents = UnsynchronisedComponents.ToArray();
			if (unsynchronisedComponents.Length == 0) return false;

			// At least one component is out of sync here, so buffering is never started for
			// nothing.
			SynchroniseComponents(unsynchronisedComponents);
			return true;
		}

		private void SynchroniseComponents(RenraTroDeviceComponent[] components)
		{
			TraceEvent(System.Diagnostics.TraceEventType.Verbose, "Synchronising {0} unsynchronised components.", new object[] { components.Length });
			// Every component is synchronised while buffering is active, so their state changes
			// are collected together.
			stateBuffer.StartBuffering(this);
			try
			{
				foreach (var component in components)
					component.SynchroniseState();
			}
			finally
			{
				// In finally so buffering always stops, even if one component's synchronisation
				// throws and the rest are skipped.
				stateBuffer.StopBuffering(this);
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// Dropping references only; the lookup and buffer are neither disposed nor
					// detached from here.
					componentLookup = null;
					stateBuffer = null;
				}
			}
			finally { base.Dispose(disposing); }
		}
	}
}
