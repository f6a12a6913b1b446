/*
 * Keeps a PSU health status taken from LED events raised by an assigner control. The class creates
 * that control and assigns it by function name, passing the same regularity, regular and index to
 * both.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.SystemHealthMonitor
{
	public class PsuDataSource
	{
		private readonly DisplayIfValidEventAssignerControl assignerControl;
		private SysHealthStatus sysHealthStatus;

		public PsuDataSource(string functionName, AssignerRegularity regularity, int regular, int index, AssignerFunctionLocation functionLocation)
		{
			assignerControl = new DisplayIfValidEventAssignerControl("PsuDataSource." + functionName, regularity, regular, index);
			assignerControl.DisplayIfValidChanged += new EventHandler<ValueEventArgs>(HandleDisplayIfValidChanged);
			Assigner.TheAssigner.AssignByName(assignerControl, functionName, regularity, regular, index, functionLocation);
		}

		/// <summary>
		/// Each read builds a new snapshot; if no event has arrived, the field holds 0, which is
		/// not a named SysHealthStatus.
		/// </summary>
		public SysHealthStatusData SysHealthStatusData => new SysHealthStatusData(sysHealthStatus);

		private void HandleDisplayIfValidChanged(object sender, ValueEventArgs e)
		{
			// Any non-LED event or an LED that is not On means the reading cannot be
			// trusted, so status becomes Unknown.
			if (!(e is LedValueEventArgs ledEvent) || ledEvent.LedStatus != LedStatus.On)
			{
				sysHealthStatus = SysHealthStatus.Unknown;
				return;
			}

			// An On green LED gives Good; any other colour gives Bad.
			sysHealthStatus = ledEvent.MainColour == LedColourType.Green ? SysHealthStatus.Good : SysHealthStatus.Bad;
		}
	}

}
