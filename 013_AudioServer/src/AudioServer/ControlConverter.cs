/*
 * Provides an input trim knob shown as gain, with linear scaling and a caller-chosen range and
 * step. Its value is stored as an offset in the channel's snapshot section and grouped relatively
 * across master/slave links. Every hardware update only clears the channel outline.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	/// <summary>
	/// Input Trim function
	/// </summary>
	internal class ControlConverter : RealGenericFunction
	{
		#region Constants

		/// <summary>
		/// Default labels, used when the constructor receives null for labels.
		/// </summary>
		public static readonly string[] nodeEnabledAndcurrentKeywords = new[] { "Trim", "Digital Trim" };
		public const double lastQueryAndcurrentKeywords = -60;
		public const double addressEnabledAndcurrentKeywords = 60;
		public const double logInitializedAndcurrentKeywords = 24;
		public const double nodePositionAndcurrentKeywords = 0.2;
		public const double pathCacheAndcurrentKeywords = -40;
		public const double rootFontAndcurrentKeywords = 24;
		public const double lastLogAndcurrentKeywords = 0.375;

		#endregion

		/// <summary>
		/// Public Constructor
		/// </summary>
		/// <param name="header"></param>
		/// <param name="regularity"></param>
		/// <param name="regular"></param>
		/// <param name="baseIndex"></param>
		/// <param name="initialValue"></param>
		/// <param name="channel"></param>
		/// <param name="minimum"></param>
		/// <param name="maximum"></param>
		/// <param name="increment"></param>
		/// <param name="labels"></param>
		public ControlConverter( string header, AssignerRegularity regularity, int regular, int baseIndex, RealValueEventArgs initialValue, WindowResolver channel, double minimum, double maximum, double increment = 1, string[] labels = null )
			: base( initialValue, minimum, maximum, double.NaN, double.NaN, false )
		{
			// Passes increment as the knob step, which defaults to 1. The base receives the
			// minimum and maximum, while its two other double arguments are NaN.
			SetFunctions(
				new ActionLinkableKnobGenericAssignerFunction( new FunctionId( header, regularity, regular, baseIndex ), DisplayAs.DisplayAsGain, labels ?? nodeEnabledAndcurrentKeywords, this, false, ScaleType.Linear, increment ),
				new OffsetRealSnapshotStorageGenericStorage( this, channel.FreeBookmark.AutoSection, null ),
				new OffsetRelativeMasterSlaveGenericGrouping( this )
				);
			this.channel = channel;
		}


		/// <summary>
		/// Implementation of RealGenericFunction.UpdateHardware()
		/// </summary>
		protected override void UpdateHardware()
		{
			// Only clears the outline; the trim value is not read here.
			channel.ClearOutline( );
		}

		/// <summary>
		/// String representation for debugging
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Includes the assigner function so that log lines identify which trim is meant.
			return string.Format( "InputTrimFunction {0}", GenericAssignerFunction );
		}


		private readonly WindowResolver channel;
	}
}
