/*
 * Selects a stereo channel mono mode from the StereoChannelMonoMode enum, starting at MonoOff. The
 * value is stored in the channel's snapshot section and linked across master/slave groups, and
 * hardware updates only clear the channel outline.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;

namespace AudioServer
{
	internal class ImageProvider : EnumGenericFunction<StereoChannelMonoMode>
	{
		/// <summary>
		/// Holds every value of the enum, in the order Enum.GetValues returns them, and is passed
		/// to the base constructor as the function's list of values.
		/// </summary>
		public static readonly StereoChannelMonoMode[ ] firstColorAndcurrentKeywords = ( (StereoChannelMonoMode[] )(Enum.GetValues( typeof( StereoChannelMonoMode ) ) ) );
		
		private static readonly string[] Labels = new[] { "Mono", "Mono Mode" };
		private static readonly EnumValueEventArgs<StereoChannelMonoMode> DefaultValue = EnumValueEventArgs<StereoChannelMonoMode>.GetEnumValueEventArgs(StereoChannelMonoMode.MonoOff);



		public ImageProvider(string header, AssignerRegularity regularity, int regular, int baseIndex, WindowResolver channel)
			: base( DefaultValue, firstColorAndcurrentKeywords, false)
		{
			SetFunctions(
				new ActionLinkableEnumGenericAssignerFunction< StereoChannelMonoMode >( new FunctionId( header, regularity, regular, baseIndex ), Labels, this, DisplayAs.DisplayAsEnum ),
				new SnapshotStorageGenericStorage( this, channel.FreeBookmark.AutoSection, null ),
				new LinkToMasterSlaveGenericGrouping( this )
				);

			this.channel = channel;
		}

		protected override void UpdateHardware( )
		{
			channel.ClearOutline( );
		}

		private readonly WindowResolver channel;
	}
}
