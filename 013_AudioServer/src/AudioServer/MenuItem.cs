/*
 * Exposes an on/off switch, off by default and labelled as auto cue unless the caller supplies its
 * own legends; it is saved with the showfile's misc items and never grouped, and every hardware
 * update calls CloneComponent on the supplied BookmarkContext.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class MenuItem : BoolGenericFunction
	{
		private static readonly BoolValueEventArgs logEnabled = BoolValueEventArgs.False;

		private static readonly string[] nextUri = new[] { "ACue", "Auto Cue" };

		private readonly BookmarkContext rootUserData;

		public MenuItem(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, BookmarkContext activeNames, string[] colorEnabled = null)
			: base(logEnabled, false)
		{
			SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, colorEnabled ?? nextUri, this), new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc), new NoGenericGrouping(this));

			rootUserData = activeNames;
		}

		protected override void UpdateHardware()
		{
			rootUserData.CloneComponent();
		}
	}
}
