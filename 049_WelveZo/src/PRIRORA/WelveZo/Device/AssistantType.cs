/*
 * Brings unsynchronised components back in sync by having each one synchronise its state while the
 * shared state buffer is held open with this instance as owner. The list of unsynchronised
 * components is rebuilt from the lookup's snapshot on every query, so it reflects the current
 * component flags.
 */
using System.Diagnostics;
using System.Linq;

using PRIRORA.WelveZo.Implementation;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Device
{
	internal sealed class AssistantType : AddinResolver, ISynchronises
	{
		private ILooksUpComponents componentLookup;
		private IBuffersTxComponentStates stateBuffer;

		internal AssistantType(ILooksUpComponents componentLookup, IBuffersTxComponentStates stateBuffer)
		{
			this.componentLookup = componentLookup;
			this.stateBuffer = stateBuffer;
		}

		private RenraTroDeviceComponent[] UnsynchronisedComponents
		{
			get { return componentLookup.ComponentsById.Values.Where(component => !component.StateIsSynchronised).ToArray(); }
		}

		public bool IsSynchronised
		{
			get { return !UnsynchronisedComponents.Any(); }
		}

		public bool Synchronise()
		{
			RenraTroDeviceComponent[] components = UnsynchronisedComponents;

			if (components.Length == 0)
			{
				// Returns false when no component needed work and true after synchronising at
				// least one.
				return false;
			}

			SynchroniseComponents(components);
			return true;
		}

		private void SynchroniseComponents(RenraTroDeviceComponent[] components)
		{
			AttachDisk(TraceEventType.Verbose, "Synchronising {0} unsynchronised components.", components.Length);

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
				// Runs in finally, so the buffer is released with the same owner even when a
				// component throws.
				stateBuffer.StopBuffering(this);
			}
		}

		protected override void UnregisterPane(bool disposing)
		{
			try
			{
				if (disposing)
				{
					componentLookup = null;
					stateBuffer = null;
				}
			}
			finally
			{
				base.UnregisterPane(disposing);
			}
		}
	}
}
