using PRIRORA.CmdInterp;
using System.ComponentModel.Composition;

namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
	/// <summary>
	/// Groups the subcommands that configure the client's subscriptions under "SUBscriptions".
	/// </summary>
	[Export(typeof(Command))]
	internal sealed class SubscriptionsCommandLevel : CommandGroup<SubscriptionsCommandLevel.SubscriptionCommand>
	{
		public SubscriptionsCommandLevel()
		{
		}

		public override CmdLevel Level
		{
			get
			{
				return new CmdLevel("SUBscriptions", "Commands that configure subscriptions");
			}
		}

		/// <summary>
		/// Only types derived from this are imported into the group.
		/// </summary>
		public abstract class SubscriptionCommand : Command
		{
		}
	}
}
