/*
 * Builds the RXMONitoring command level, which holds the START and STOP commands that turn
 * reception of monitoring messages on and off.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal class XmlFileLoaderDriveConverter : Command
	{
		private readonly CmdLevel windowCollection;

		internal XmlFileLoaderDriveConverter()
		{
			windowCollection = new CmdLevel("RXMONitoring", "Commands that configure the reception of monitoring messages.");
			windowCollection.AddCmd(new ActivityDriveConverter().Cmd);
			windowCollection.AddCmd(new StubLoaderDriveConverter().Cmd);
		}

		public override CmdBase Cmd => windowCollection;
	}
}
