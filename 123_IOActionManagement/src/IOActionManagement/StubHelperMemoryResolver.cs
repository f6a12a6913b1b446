/*
 * An output action host that accepts only event output settings, opts out of routing, supplies no
 * rebuild control and applies nothing to the output.
 */
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.IOActionManagement;
using PRIRORA.RoutingEngine.IO;

namespace IOActionManagement
{
	internal class StubHelperMemoryResolver : OutputActionHost
	{
		public StubHelperMemoryResolver () : base()
		{}

		// Overridden methods
		public override bool IsRoutable { get { return false; } }

		public override bool ProcessesSettings (OutputActionEventArgs actionSettings)
		{
			// This is a type test, so null or any other settings type yields false.
			return actionSettings is EventOutputActionEventArgs;
		}

		// Hide not needed stuff
		internal override ITriggerSelriFen RebuildControl { get{ return null; } }
		protected override void ApplyActionToOutput (OutputActionEventArgs actionSettings)
		{}

	}
}
