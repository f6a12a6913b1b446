/*
 * Groups six commands, including SUBscribe and UNSUBscribe, under a SUBscriptions command level
 * that is built once in the constructor.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal sealed class BookmarkDesignerDriveConverter : Command
	{
		private readonly CmdLevel windowCollection;

		internal BookmarkDesignerDriveConverter()
		{
			windowCollection = new CmdLevel("SUBscriptions", "Commands that configure subscriptions");
			windowCollection.AddCmd(new ConfigSerializerDriveConverter().Cmd);
			windowCollection.AddCmd(new TemplateScopeDriveConverter().Cmd);
			windowCollection.AddCmd(new XmlFileInvokerDriveConverter().Cmd);
			windowCollection.AddCmd(new DeploymentTypeDriveConverter().Cmd);
			windowCollection.AddCmd(new WindowContextDriveConverter().Cmd);
			windowCollection.AddCmd(new PaneQueueDriveConverter().Cmd);
		}

		/// <summary>
		/// Returns the same level object on every access, so every caller sees the children added
		/// in the constructor.
		/// </summary>
		public override CmdBase Cmd => windowCollection;
	}
}
