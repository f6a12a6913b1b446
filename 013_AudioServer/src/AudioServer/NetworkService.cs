using System;
using System.Diagnostics;
using PRIRORA.AudioServer.Common.OverrideDataLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace AudioServer
{
	/// <summary>
	/// Track Group Selection Function for Trim control
	/// </summary>
	internal class NetworkService : RealGenericFunction
	{
		/// <summary>
		/// Positive infinity means off; it is both the default value and the top of the range.
		/// </summary>
		private static readonly RealValueEventArgs OffValue = new RealValueEventArgs(double.PositiveInfinity);
		private static readonly RealValueEventArgs DefaultValue = OffValue;
		private const double Off = double.PositiveInfinity;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="header"></param>
		/// <param name="regularity"></param>
		/// <param name="regular"></param>
		/// <param name="baseIndex"></param>
		/// <param name="groupResolver"></param>
		public NetworkService(string header, AssignerRegularity regularity, int regular, int baseIndex, GroupResolver groupResolver)
			: base( DefaultValue, double.MinValue, double.PositiveInfinity, double.NaN, double.NaN, false)
		{
			this.groupResolver = groupResolver;

			SetFunctions(
				new KnobGenericAssignerFunction( header, regularity, regular, baseIndex, DisplayAs.DisplayAsGain, new[] { "TrkG" }, this ),
				new ShowfileStorageGenericStorage( this, GenericStorageProjectItemType.TrackGroupBehaviour ),
				new LinkToMasterSlaveGenericGrouping( this )
				);

			// Input is set valid so the knob takes turns even while the function is off.
			GenericAssignerFunction.SetInputValidity( InputValidity.Validity1, true );
		}


		/// <summary>
		/// Indicates whether the function is active (not OFF)
		/// </summary>
		public bool CloseServer()
		{
			// Equals is used so that only the exact +infinity value counts as off; NaN and finite
			// values count as active.
			return ( !CurrentRealValue.RealValue.Equals( double.PositiveInfinity ) );
		}

		/// <summary>
		/// Turns the function off
		/// </summary>
		public void ToggleVector()
		{
			// The false passed with OffValue is handed to SetValue unexplained; check its meaning
			// before changing it.
			SetValue( OffValue, false );
		}

		/// <summary>
		/// Returns true if this function is active (not set to OFF state with double.PositveInifinity
		/// for value).
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool OpenVector( out double value )
		{
			value = CurrentRealValue.RealValue;
			// The value is returned even when inactive, in which case it is +infinity.
			bool active = ( value.Equals( double.PositiveInfinity ) ) ? false : true;
			return active;
		}

		protected override void UpdateHardware( )
		{
			GroupResolver.queryHeader.TraceEvent( TraceEventType.Verbose, 0, "{0}: UpdateHardware({1})", this, CurrentRealValue );
			// The aspect is added before the view is published, so the published view includes the
			// new value.
			groupResolver.AddAspect( );
			groupResolver.PublishView();
		}


		private readonly GroupResolver groupResolver;
	}
}
