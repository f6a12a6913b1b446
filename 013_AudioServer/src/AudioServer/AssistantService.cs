/*
 * A boolean setting that starts false, builds its switch assigner, showfile storage under the
 * Monitoring item type and no grouping once in the constructor, and on every UpdateHardware call
 * from the base class forwards to DeleteTemplate on the BitmapInfo it was given.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	// {{{ AssistantService
	/// <summary>
	/// Control for AutoDim enable.
	/// </summary>
	internal class AssistantService : BoolGenericFunction
	{ // {{{ ...

		private readonly BitmapInfo valuesToken;
		/// <summary>
		/// Shared across instances and handed to the base constructor as the starting value, so
		/// every new object begins switched off.
		/// </summary>
		private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;
		private static readonly string[] nextUri = new string[3] { "ADim", "Auto Dim", "PFL Auto Dim" };

		/// <summary>
		/// Create an instance.
		/// </summary>
		public AssistantService(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, BitmapInfo activeNames) : base(windowCount, false)
		{
			valuesToken = activeNames;
			SetFunctions(new SwitchGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, this),
				new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring),
				new NoGenericGrouping(this));
		}

		private void DeployAssistant()
		{
		}

		/// <summary>
		/// The hardware changed.
		/// </summary>
		protected override void UpdateHardware()
		{
			valuesToken.DeleteTemplate();
		}
	} // }}}
} // }}}
