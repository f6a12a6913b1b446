/*
 * Registers a "State" console command whose handler prints the current State of the domain handler
 * held by DanteAPI on one line, using the state's string form.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Domains;

namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal sealed class TreeNodeHelperOutlineAttribute : Command
	{
		#region private

		private void Execute()
		{
			System.Console.WriteLine("State is: {0}", DanteAPI.DomainHandler.State);
		}

		#endregion

		#region overridden

		public override Cmd Cmd
		{
			get
			{
				return new Cmd("State", "Show state of domain handler", Execute);
			}
		}
		#endregion
	}
}
