/*
 * An enumerated setting choosing a MonitorSectionPFLSource value, starting at None and saved in
 * the showfile under the Monitoring item type; the constructor wires an enum assigner that
 * displays the choice as a string, and each UpdateHardware call forwards to EditNetwork on the
 * BitmapInfo passed in.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using AudioProcessingAssignerArgs = PRIRORA.NetworkTypes.AudioProcessingAssignerArgs;

namespace AudioServer
{
	// {{{ ProjectQueue
	
	/// <summary>
	/// PFL source.
	/// </summary>
	internal class ProjectQueue : EnumGenericFunction<AudioProcessingAssignerArgs.MonitorSectionPFLSource>
	{ // {{{ ...

		/// <summary>
		/// Obtained through GetEnumValueEventArgs once for the class and passed to the base as the
		/// starting choice.
		/// </summary>
		private static readonly EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionPFLSource> windowList = EnumValueEventArgs<AudioProcessingAssignerArgs.MonitorSectionPFLSource>.GetEnumValueEventArgs(AudioProcessingAssignerArgs.MonitorSectionPFLSource.None);

		/// <summary>
		/// The AudioProcessingAssignerArgs.MonitorSectionPFLSource functions names.
		/// </summary>
		private static readonly string[] nextUri = new string[2] { "PPFL", "PFL PFL" };
		/// <summary>
		/// Receives the hardware-change forwarding; readonly, so it cannot be swapped after
		/// construction.
		/// </summary>
		private readonly BitmapInfo valuesToken;

		/// <summary>
		/// Create an instance.
		/// </summary>
		public ProjectQueue(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, BitmapInfo activeNames) : base(windowList, null, false)
		{
			valuesToken = activeNames;
			SetFunctions(new EnumGenericAssignerFunction<AudioProcessingAssignerArgs.MonitorSectionPFLSource>(nameToken, reasonCount, syncObjectLength, activeKeywords, nextUri, this, DisplayAs.DisplayAsString),
				new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Monitoring),
				new NoGenericGrouping(this));
		}

		/// <summary>
		/// The GUI needs update due to a hardware change callback.
		/// </summary>
		protected override void UpdateHardware()
		{
			valuesToken.EditNetwork();
		}
	} // }}}
} // }}}
