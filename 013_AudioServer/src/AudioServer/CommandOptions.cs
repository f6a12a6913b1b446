using PRIRORA.AssignerGroups;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	// {{{ CommandOptions
	/// <summary>
	/// The stereo monitoring leg choice.
	/// </summary>
	internal class CommandOptions : EnumGenericFunction<StereoMonitoringLegChoice>
	{ // {{{ ...

		/// <summary>
		/// Default is MonoAndMonoZ; shared by all instances as the initial value passed to the
		/// base.
		/// </summary>
		private static readonly EnumValueEventArgs<StereoMonitoringLegChoice> windowList = EnumValueEventArgs<StereoMonitoringLegChoice>.GetEnumValueEventArgs(StereoMonitoringLegChoice.LeftAndRight);

		/// <summary>
		/// The StereoMonitoringLegChoice functions names.
		/// </summary>
		private static readonly string[] nextUri = new string[2] { "MTo", "Mono To" };
		/// <summary>
		/// Observer notified when the hardware reports a change.
		/// </summary>
		private readonly BitmapInfo valuesToken;

		/// <summary>
		/// Create an instance.
		/// </summary>
		public CommandOptions(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, BitmapInfo activeNames) : base(windowList, null, false)
		{
			valuesToken = activeNames;
			// Enum assigner shows LongText, persisted in the show file as a large item and never
			// grouped.
			SetFunctions(new EnumGenericAssignerFunction<StereoMonitoringLegChoice>(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, this, DisplayAs.DisplayAsString),
				new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring),
				new NoGenericGrouping(this));
		}

		/// <summary>
		/// The GUI needs update due to a hardware change callback.
		/// </summary>
		protected override void UpdateHardware()
		{
			// Only the observer is told; this class does not push values itself.
			valuesToken.NavigateEditor();
		}
	} // }}}
} // }}}
