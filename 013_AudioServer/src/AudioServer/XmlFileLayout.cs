/*
 * Selects a processing block input as an enum function over ChannelSource, stored in the block's
 * snapshot section and linked across master/slave groups. SearchDatabase and OrderSolution
 * translate between the block's Input values and ChannelSource. Each hardware update writes the
 * translated current value to block.ResolveControl.
 */
using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;

namespace AudioServer
{
	/// <summary>
	/// Selects the input of the processing block
	/// </summary>
	internal class XmlFileLayout : EnumGenericFunction< ChannelSource >
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="header"></param>
		/// <param name="regularity"></param>
		/// <param name="regular"></param>
		/// <param name="baseIndex"></param>
		/// <param name="input"></param>
		/// <param name="block"></param>
		public XmlFileLayout(string header, AssignerRegularity regularity, int regular, int baseIndex, ActivatorLayout.Input input, ActivatorLayout block)
			: base( new EnumValueEventArgs< ChannelSource >( SearchDatabase( input ) ), null, false)
		{
			SetFunctions(
				new ActionLinkableEnumGenericAssignerFunction< ChannelSource >( new FunctionId( header, regularity, regular, baseIndex ), Labels, this, DisplayAs.Enum ),
				new SnapshotStorageGenericStorage( this, block.AutoSection, null ),
				new LinkToMasterSlaveGenericGrouping( this )
				);
			this.block = block;
		}

		private static readonly string[] Labels = new[] { " AB " };

		/// <summary>
		/// Maps Input to ChannelSource. RecordReturn maps to ChannelSource.Null, and any other
		/// unlisted value throws ArgumentOutOfRangeException.
		/// </summary>
		public static ChannelSource SearchDatabase( ActivatorLayout.Input processingBlockInput )
		{
			switch ( processingBlockInput )
			{
				case ActivatorLayout.Input.MainA:					return ChannelSource.MainA;
				case ActivatorLayout.Input.MainB:					return ChannelSource.MainB;
				case ActivatorLayout.Input.RecordReturn:			return ChannelSource.Null;
				default: throw new ArgumentOutOfRangeException( "processingBlockInput" );
			}
		}

		/// <summary>
		/// Reverses SearchDatabase for MainA and MainB. Null has no input and throws
		/// ArgumentException, so RecordReturn maps out but not back.
		/// </summary>
		public static ActivatorLayout.Input OrderSolution(ChannelSource channelSource)
		{
			switch ( channelSource )
			{
				case ChannelSource.Null:							throw new ArgumentException("No processing block input conversion for argument", "channelSource");
				case ChannelSource.MainA:							return ActivatorLayout.Input.MainA;
				case ChannelSource.MainB:							return ActivatorLayout.Input.MainB;
				default:											throw new ArgumentOutOfRangeException("channelSource");
			}
		}

		/// <summary>
		/// Selected processing block input
		/// </summary>
		public ActivatorLayout.Input IncreaseAspect
		{
			get
			{
				// Throws if the current value is ChannelSource.Null, for example when the function
				// was built from RecordReturn.
				return OrderSolution(CurrentEnumValue.EnumValue);
			}
		}

		/// <summary>
		/// Implementation of EnumGenericFunction.UpdateHardware( )
		/// </summary>
		protected override void UpdateHardware( )
		{
			// Example: a current value of ChannelSource.MainB sets ResolveControl to Input.MainB.
			block.ResolveControl = IncreaseAspect;
		}

		private readonly ActivatorLayout block;
	}
}
