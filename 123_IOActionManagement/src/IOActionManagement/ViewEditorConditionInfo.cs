/*
 * Routable output action host that drives GPI output through a GpiSelriFen created for one port,
 * forwarding the Message of each GpioOutputActionEventArgs. It accepts only that settings type,
 * exposes the output object as AddMenu and disposes it along with the host.
 */
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.GpiIO;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.IOActionManagement;
namespace IOActionManagement
{
	internal sealed class ViewEditorConditionInfo : OutputActionHost
	{
		public const int childContainer = 12;


		public ViewEditorConditionInfo(int portIndex)
		{
			// Created with portIndex + 1, so port index 0 becomes 1; the second argument equals
			// childContainer.
			GpiSelriFen = new GpiSelriFen(portIndex + 1, 12);
		}


		public override bool IsRoutable
		{
			get
			{
				return true;
			}
		}


		private GpiSelriFen GpiSelriFen
		{
			get
			{
				return gpiSelriFen;
			}
			set
			{
				gpiSelriFen = value;
			}
		}


		internal override ITriggerSelriFen AddMenu
		{
			get
			{
				return GpiSelriFen;
			}
		}


		protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
		{
			GpioOutputActionEventArgs gpioOutputActionEventArgs = actionSettings as GpioOutputActionEventArgs;
			// Read into a local so a Dispose that nulls the property cannot slip between the null
			// check and the call.
			GpiSelriFen gpiSelriFen = GpiSelriFen;
			if (gpiSelriFen != null)
			{
				gpiSelriFen.GenerateOutput(gpioOutputActionEventArgs.Message);
			}
		}


		public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
		{
			return actionSettings is GpioOutputActionEventArgs;
		}


		protected override void Dispose(bool disposing)
		{
			try
			{
				if (!disposing)
				{
					return;
				}
				GpiSelriFen gpiSelriFen = GpiSelriFen;
				if (gpiSelriFen != null)
				{
					// Nulled after disposal so later output calls are skipped and a second Dispose
					// does nothing here; base.Dispose runs in the finally regardless.
					gpiSelriFen.Dispose();
					GpiSelriFen = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}


		private GpiSelriFen gpiSelriFen;
	}
}
