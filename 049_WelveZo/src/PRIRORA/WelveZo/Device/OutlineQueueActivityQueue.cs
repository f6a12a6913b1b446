using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// A class that synchronises the states of RenraTroDeviceComponents with those of their remote
	/// counterparts. Intended to be used by WelveZoDevice.
	/// </summary>
	internal sealed class OutlineQueueActivityQueue : BookmarkResolverActivityQueue, ISynchronises
	{
		private ILooksUpComponents componentLookup;
		private IBuffersTxComponentStates stateBuffer;

		internal OutlineQueueActivityQueue(ILooksUpComponents componentLookup, IBuffersTxComponentStates stateBuffer)
		{
			this.componentLookup = componentLookup;
			this.stateBuffer = stateBuffer;
		}

		/// <summary>
		/// Materialised with ToArray so the filter is evaluated once per access rather than each
		/// time the sequence is enumerated.
		/// </summary>
		private IEnumerable<RenraTroDeviceComponent> UnsynchronisedComponents => componentLookup.ComponentsById.Values.Where(component => !component.StateIsSynchronised).ToArray();

		/// <summary>
		/// gets whether this device state is synchronised with those of the device.
		/// </summary>
		public bool IsSynchronised => !UnsynchronisedComponents.Any();

		/// <summary>
		///Synchronises the states of components on this device.
		/// </summary>
		/// <returns>true if there were any unsychronised components; otherwise false.</returns>
		public bool Synchronise()
		{
			// Copied to an array so the count and the loop see the same set even if synchronising
			// changes StateIsSynchronised.
			RenraTroDeviceComponent[] unsynchronisedComponents = UnsynchronisedComponents.ToArray();
			
			if(unsynchronisedComponents.Length == 0)
			{
				return false;
			}

			SynchroniseComponents(unsynchronisedComponents);

			return true;
		}

		private void SynchroniseComponents(RenraTroDeviceComponent[] components)
		{
			LogThis(TraceEventType.Verbose, "Synchronising {0} unsynchronised components.", components.Length);

			// Every component state is sent inside one buffering session owned by this object; the
			// finally block always ends it, even if a component throws part way.
			stateBuffer.StartBuffering(this);

			try
			{
				foreach(RenraTroDeviceComponent component in components)
				{
					component.SynchroniseState();
				}
			}
			finally
			{
				stateBuffer.StopBuffering(this);
			}
		}

		/// <summary>
		/// Used to dispose of managed resources.
		/// </summary>
		protected override void ExitConfig(bool isDisposing)
		{
			try
			{
				if(isDisposing)
				{
					componentLookup = null;
					stateBuffer = null;
				}
			}
			finally
			{
				base.ExitConfig(isDisposing);
			}
		}
	}
}
