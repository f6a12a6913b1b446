/*
 * A mutually cancelling boolean switch within the given set, starting at False, with no storage
 * and no grouping. Each hardware update calls RegisterBookmark on the supplied loader.
 */
using PRIRORA.AudioServer.Common;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class ComponentList : IntercancellingBoolGenericFunction
	{
		#region Private Fields

		// Make sure that the default initial value is `False'
		private static readonly BoolValueEventArgs logEnabled = BoolValueEventArgs.False;
		/// <summary>
		/// Legend strings of increasing length for the switch function.
		/// </summary>
		private static readonly string[] nextUri = new [] { "Sl", "Sel", "Select" };
		/// <summary>
		/// Not checked for null here, and UpdateHardware dereferences it directly.
		/// </summary>
		private readonly ConditionLoader rootUserData;

		#endregion Private Fields

		#region Public Constructors

		public ComponentList(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, IntercancelSet activeNames, ConditionLoader colorEnabled) : base(activeNames, logEnabled)
		{
			this.rootUserData = colorEnabled;

			this.SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, this), new NoGenericStorage(this), new NoGenericGrouping(this));
		}

		#endregion Public Constructors

		#region Protected Methods

		protected override void UpdateHardware()
		{
			this.rootUserData.RegisterBookmark();
		}

		#endregion Protected Methods
	}
}
