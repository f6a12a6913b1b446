/*
 * Defines a single-legend switch labelled R-L that starts off, is stored in the EditorContext's
 * AutoSection snapshots and is linked across master/slave groups. UpdateHardware is empty, so
 * changes are kept and displayed but not forwarded.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	class ToolbarQueue : BoolGenericFunction
	{
		public ToolbarQueue(string session, AssignerRegularity functionLockout, int group, int id, EditorContext ec)
			: base(outputLength, false)
		{
			SetFunctions(new SwitchGenericAssignerFunction(session, functionLockout, group, id, lastColor, this),
				new SnapshotStorageGenericStorage(this, ec.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this));
		}

		static readonly string[] lastColor = new[] { "R-L" };

		static readonly BoolValueEventArgs outputLength = BoolValueEventArgs.False;

		protected override void UpdateHardware()
		{

		}
	}
}
