/*
 * Routes one axis of a sound object's position between a network control and a local real-valued
 * function bounded 0 to 1. Values arriving on the control are clamped and shown on the function's
 * displays. Local input is forwarded unchanged back out through the control. The constructor
 * assigns no network target. UpdateControlFunctionRouting must be called with a mapping area to
 * assign the control to the "RealOscFunction" parameter for this axis and area, and it is called
 * again to re-point the control when the area changes.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.OscControl.Assigner;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.OscControl.DbSoundscape
{
	public class DbSoundscapeObjectPositionRouter
	{
		private static readonly SeverityTraceSource SeverityTraceSource = new SeverityTraceSource("DbSoundscapeObjectPositionRouter",
			                                                                                          SourceLevels.Information);
		/// <summary>
		/// Range given to the inner function; its default becomes the midpoint.
		/// </summary>
		private const double MinValue = 0;
		private const double MaxValue = 1;
		private readonly PositionAssignerFunction positionGatherer;
		private readonly DisplayIfValidEventAssignerControl _positionAssignableControl;
		private readonly DbSoundscapeAxis _dbSoundscapeAxis;

		public DbSoundscapeObjectPositionRouter(string positionAssignerFunctionName, AssignerRegularity regularity, int regular, DbSoundscapeAxis dbSoundscapeAxis)
		{
			positionGatherer = new PositionAssignerFunction(positionAssignerFunctionName, regularity, regular, 0, MinValue, MaxValue);
			_positionAssignableControl = new DisplayIfValidEventAssignerControl(positionAssignerFunctionName, regularity, regular, 0);
			_dbSoundscapeAxis = dbSoundscapeAxis;

			_positionAssignableControl.PrepareChanged += OnPrepareChanged;
			_positionAssignableControl.DisplayChanged += OnValueChanged;

			positionGatherer.Output += OnOutput;
		}

		public void UpdateControlFunctionRouting(DbSoundscapeMappingArea mappingArea)
		{
			// The display id depends on both the axis and the mapping area, so each area selects a
			// different position parameter of the device.
			int displayId = global::AudioServer.PartitionProvider.SortVector(OscDeviceType.DbSoundscape, DbSoundscapeOscProtocol.GetSoundObjectPositionParameterId(_dbSoundscapeAxis, mappingArea));
			AssignerLib.Assigner.TheAssigner.AssignById(_positionAssignableControl, new NetworkFunctionId("RealOscFunction", 
																														_positionAssignableControl.Regularity,
				_positionAssignableControl.Regular,
				displayId,
				AssignerFunctionLocation.AudioServer));
		}

		private void OnOutput(object sender, ValueEventArgs e)
		{
			// Local output is sent as is; clamping applies only on the display path.
			_positionAssignableControl.Send(e);
		}

		private void OnPrepareChanged(object sender, PrepareEventArgs e)
		{
			// Non-real prepare data is logged as a warning and ignored.
			RealPrepareEventArgs prepareEventArgs = e as RealPrepareEventArgs;
			if (prepareEventArgs == null)
			{
				SeverityTraceSource.TraceEvent(TraceEventType.Warning, 0, "Invalid PrepareEventArgs");
				return;
			}

			positionGatherer.UpdatePrepareData(prepareEventArgs);
		}

		private void OnValueChanged(object sender, ValueEventArgs e)
		{
			// Non-real values are logged as a warning and not displayed.
			RealValueEventArgs realValueEventArgs = e as RealValueEventArgs;
			if (realValueEventArgs != null)
			{
				positionGatherer.SetValue(realValueEventArgs);
				return;
			}

			SeverityTraceSource.TraceEvent(TraceEventType.Warning, 0, "Invalid ValueEventArgs");
		}

		/// <summary>
		/// Real assigner function that raises local input as Output and clamps values displayed
		/// from the network.
		/// </summary>
		internal class PositionAssignerFunction : RealAssignerFunction
		{
			public event EventHandler<ValueEventArgs> Output;

			internal PositionAssignerFunction(string name,
			                           AssignerRegularity regularity,
				                       int regular,
				                       int displayId,
				                       double minValueDefault,
				                       double maxValueDefault)
				: base(name, regularity, regular, displayId, DisplayAs.DisplayAsReal, minValueDefault + (maxValueDefault - minValueDefault) / 2, minValueDefault, maxValueDefault)
			{
			}

			protected override void Input(ValueEventArgs e)
			{
				Output?.Invoke(this, e);
			}

			internal void SetValue(RealValueEventArgs realValueEventArgs)
			{
				// Only the value is clamped; the surface id is carried over.
				SendToDisplays(new RealValueEventArgs(TrimEdges(realValueEventArgs.RealValue), realValueEventArgs.SurfaceId));
			}

			internal void UpdatePrepareData(RealPrepareEventArgs prepareEventArgs)
			{
				HelperFunctions.PassOnPrepareData(prepareEventArgs, this, true, true, true, true);
				PrepareAgain();
			}

			/// <summary>
			/// Clamps to the base class's own MinValue and MaxValue, not the router's constants:
			/// 1.3 gives 1, -0.2 gives 0, 0.4 is unchanged. A NaN fails both comparisons and passes
			/// through.
			/// </summary>
			private double TrimEdges(double realValue)
			{
				if (realValue <= base.MinValue)
				{
					return base.MinValue;
				}

				if (realValue >= base.MaxValue)
				{
					return base.MaxValue;
				}

				return realValue;
			}
		}
	}
}
