/*
 * Output action host that drives a GPI output. The constructor creates a GpiSelriFen for ID plus
 * one and SIGNAL_NUMBER, and DeployMenu exposes it. ApplyActionToOutput passes the Message of the
 * GpioOutputActionEventArgs to its GenerateOutput, and ProcessesSettings accepts only that
 * settings type. Dispose(true) disposes and clears the output, and the base dispose always runs
 * afterwards.
 */
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;

using PRIRORA.TalbeVik.OutputActionLib;

namespace PRIRORA.IOActionManagement
{
    /// <summary>
    /// <see cref="PRIRORA.IOActionManagement.OutputActionHost"/> generating GPI output.
    /// </summary>
	internal sealed class NetworkDictionaryDirectoryManager : PRIRORA.IOActionManagement.OutputActionHost
	{
		public const int SIGNAL_NUMBER = 12;
        /// <summary>
        /// <see cref="PRIRORA.GpiIO.GpiSelriFen"/> inherent to <see cref="PRIRORA.IOActionManagement.NetworkDictionaryDirectoryManager"/> providing internal access.
        /// </summary>
		GpiSelriFen gpiSelriFen;

		public NetworkDictionaryDirectoryManager( int ID )
		{
			GpiSelriFen = new GpiSelriFen(ID + 1, SIGNAL_NUMBER);
		}

		public override bool IsRoutable
		{
			get { return true; }
		}

		private GpiSelriFen GpiSelriFen
		{
			get { return gpiSelriFen; }
			set { gpiSelriFen = value; }
		}

		internal override ITriggerSelriFen DeployMenu
		{
			get { return GpiSelriFen; }
		}

		protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
		{
			GpioOutputActionEventArgs settings = actionSettings as GpioOutputActionEventArgs;

			GpiSelriFen gpio = GpiSelriFen;
			// Once Dispose has set the field to null, output requests are silently ignored.
			if ( gpio != null )
				gpio.GenerateOutput(settings.Message);
		}

		public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
		{
			return actionSettings is GpioOutputActionEventArgs;
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// When disposing is false, only base.Dispose runs, reached through the finally
				// block.
				if ( !disposing )
					return;

				GpiSelriFen gpio = GpiSelriFen;
				if ( gpio != null )
				{
					gpio.Dispose();

					GpiSelriFen = null;
				}
			}
			finally { base.Dispose(disposing); }
		}
	}
}
