using System;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;
using PRIRORA.DanteDotNet;
using PRIRORA.CmdInterp;
namespace PRIRORA.DanteDotNet.Diagnostics
{
	internal sealed class ServerHelperOutlineAttribute : Command
	{

		#region private

		private const string timeoutArgumentName = "timeoutMs";

		/// <summary>
		/// Event handler that is called when the ControlMessageTimeout command is ran.
		/// </summary>
		/// <param name="args">
		/// Arguments passed in from the command window. Includes parameters for this command.
		/// </param>
		private static void Execute(UserArgumentValues args)
		{
			uint timeout;
			// With no argument, or one that is not a valid unsigned integer, the current timeout
			// is printed instead of changed.
			if (args.ArgumentIsPresent(timeoutArgumentName) && args.GetUInt32ValueForArgument(timeoutArgumentName, out timeout))
			{
				Console.WriteLine(string.Format("Setting control message timeout to {0} msec", timeout));
				// The new value applies to the shared client, so it affects all later control
				// messages, not just this console.
				DanteAPI.ConMonClient.ControlMessageTimeoutMs = timeout;
			}
			else
			{
				Console.WriteLine(string.Format("Control message timeout is {0} msec", DanteAPI.ConMonClient.ControlMessageTimeoutMs));
			}
		}
		#endregion

		#region overriden

		/// <summary>
		/// <see cref="Command"/>
		/// </summary>
		public override CmdBase Cmd
		{
			get
			{
				return new Cmd("ControlMessageTimeout", "Set/show the control message timeout in msecs.", Execute,
					new OptionalArgument(timeoutArgumentName, "The timeout to set in msecs."));
			}
		}
		#endregion

	}
}
