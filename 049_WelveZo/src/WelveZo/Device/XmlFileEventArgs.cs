/*
 * Finds components whose state is not synchronised through the component lookup. Each one is asked
 * to synchronise itself while the state buffer is switched to buffering, with this object as
 * owner.
 */
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using PRIRORA.WelveZo.Device;
using PRIRORA.UtilsLib;
namespace PRIRORA.WelveZo.Device
{
	internal sealed class XmlFileEventArgs : ActionSerializer, ISynchronises
	{
		private ILooksUpComponents componentLookup;

		private IBuffersTxComponentStates stateBuffer;

		internal XmlFileEventArgs(ILooksUpComponents componentLookup, IBuffersTxComponentStates stateBuffer)
		{
			this.componentLookup = componentLookup;
			this.stateBuffer = stateBuffer;
		}

		private IEnumerable<RenraTroDeviceComponent> UnsynchronisedComponents
		{
			get
			{
				// Evaluated eagerly, so each read gives a fixed array taken at that moment.
				return (from RenraTroDeviceComponent x in componentLookup.ComponentsById.Values
					where !x.StateIsSynchronised
					select x).ToArray<RenraTroDeviceComponent>();
			}
		}

		public bool IsSynchronised
		{
			get
			{
				return !UnsynchronisedComponents.Any();
			}
		}

		public bool Synchronise()
		{
			RenraTroDeviceComponent[] unsynchronised = UnsynchronisedComponents.ToArray<RenraTroDeviceComponent>();
			if (unsynchronised.Length == 0)
			{
				// False means nothing needed doing; true means synchronisation was run for at
				// least one component.
				return false;
			}
			SynchroniseComponents(unsynchronised);
			return true;
		}

		private void SynchroniseComponents(RenraTroDeviceComponent[] components)
		{
			OpenIcon(TraceEventType.Verbose, "Synchronising {0} unsynchronised components.", new object[]
			{
				components.Length
			});
			stateBuffer.StartBuffering(this);
			try
			{
				foreach (RenraTroDeviceComponent component in components)
				{
					component.SynchroniseState();
				}
			}
			finally
			{
				// Stopping in finally means an exception from one component never leaves the
				// buffer in buffering mode.
				stateBuffer.StopBuffering(this);
			}
		}

		protected override void FreeVector(bool disposing)
		{
			try
			{
				if (disposing)
				{
					this.componentLookup = null;
					this.stateBuffer = null;
				}
			}
			finally
			{
				base.FreeVector(disposing);
			}
		}
	}

}
