/*
 * Routable input action host that listens to a GPI signal source for one port and passes each
 * detected activity to the base ProcessActivity. It accepts only GpioInputActionEventArgs and
 * exposes the source as ListPane. Disposing unhooks the handler and disposes the source.
 */
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.GpiIO;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.IOActionManagement;
namespace IOActionManagement
{
	internal sealed class DeploymentManagerConditionInfo : InputActionHost
	{
		public const int childContainer = 12;


		public DeploymentManagerConditionInfo(int portIndex, InputAction.FireHandler fireHandler) : base(fireHandler)
		{
			// The source gets portIndex + 1, so port index 0 becomes 1; the second argument equals
			// childContainer.
			GpiSignalDest = new GpiSignalDest(portIndex + 1, 12);
			GpiSignalDest.DetectedActivity += OnGpiActivityDetected;
		}


		public override bool IsRoutable
		{
			get
			{
				return true;
			}
		}


		private GpiSignalDest GpiSignalDest
		{
			get
			{
				return gpiSignalDest;
			}
			set
			{
				gpiSignalDest = value;
			}
		}


		internal override ITriggerSignalDest ListPane
		{
			get
			{
				return GpiSignalDest;
			}
		}



		public override bool ProcessesSettings(InputActionEventArgs actionSettings)
		{
			return actionSettings is GpioInputActionEventArgs;
		}


		private void OnGpiActivityDetected(object sender, GpiInputEventArgs input)
		{
			ProcessActivity(input);
		}


		protected override void Dispose(bool disposing)
		{
			try
			{
				if (!disposing)
				{
					return;
				}
				GpiSignalDest gpiSignalDest = GpiSignalDest;
				if (gpiSignalDest != null)
				{
					// The handler is unhooked before disposal and the property then nulled, so a
					// second Dispose skips this block; base.Dispose still runs in the finally even
					// if this throws.
					gpiSignalDest.DetectedActivity -= OnGpiActivityDetected;
					gpiSignalDest.Dispose();
					GpiSignalDest = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}


		private GpiSignalDest gpiSignalDest;
	}
}
