/*
 * A boolean setting that starts false, registers a switch assigner under three name forms, stores
 * its value in the showfile under the Monitoring item type, and on each UpdateHardware call
 * forwards to CloneReference on the BitmapInfo supplied at construction.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	// {{{ MemoryResolver
	/// <summary>
	/// Enable PFL mono.
	/// </summary>
	internal class MemoryResolver : BoolGenericFunction
	{ // {{{ ...

		/// <summary>
		/// Set once in the constructor, so hardware updates always reach the same instance.
		/// </summary>
		private readonly BitmapInfo valuesToken;
		private static readonly BoolValueEventArgs windowCount = BoolValueEventArgs.False;
		private static readonly string[] nextUri = new string[3] { "PFLM", "PFL M", "PFL Mono" };

		/// <summary>
		/// Create an instance.
		/// </summary>
		public MemoryResolver(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, BitmapInfo activeNames) : base(windowCount, false)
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
			valuesToken.CloneReference();
		}
	} // }}}
} // }}}
