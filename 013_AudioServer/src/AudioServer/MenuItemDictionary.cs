/*
 * Defines a two-legend switch that starts on, is kept in the EditorContext's AutoSection snapshots
 * and is linked across master/slave groups.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	class MenuItemDictionary : BoolGenericFunction
	{
		public MenuItemDictionary(string session, AssignerRegularity functionLockout, int group, int id, EditorContext ec)
			: base(outputLength, false)
		{
            SetFunctions(new SwitchGenericAssignerFunction(session, functionLockout, group, id, lastColor, this),
				new SnapshotStorageGenericStorage(this, ec.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this));
		}

        static readonly string[] lastColor = new[] { "User", "Show User" };

        static readonly BoolValueEventArgs outputLength = BoolValueEventArgs.True;

        /// <summary>
        /// Empty, so the value is only stored, grouped and displayed, and nothing is sent onward
        /// when it changes.
        /// </summary>
        protected override void UpdateHardware()
		{

		}
	}
}
