using System;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace PRIRORA.SystemHealthMonitor
{
	public class NetworkAdapterDataSource
	{
		private readonly DisplayIfValidEventAssignerControl assignerControl;
		private string uniqueAdapterId;

		public NetworkAdapterDataSource(string functionName, AssignerRegularity regularity, int regular, int index, AssignerFunctionLocation functionLocation)
		{
			assignerControl = new DisplayIfValidEventAssignerControl("NetworkAdapterDataSource." + functionName, regularity, regular, index);
			assignerControl.DisplayIfValidChanged += new EventHandler<ValueEventArgs>(HandleDisplayIfValidChanged);
			// The assigner is given PerConsole with zeros rather than the regularity, regular and index
			// passed to the constructor, which go only to the control.
			Assigner.TheAssigner.AssignByName(assignerControl, functionName, AssignerRegularity.PerConsole, 0, 0, functionLocation);
		}

		public string UniqueAdapterId
		{
			get => uniqueAdapterId;
			private set => uniqueAdapterId = value;
		}

		/// <summary>
		/// Only text events update the ID; any other event kind leaves the previous value.
		/// </summary>
		private void HandleDisplayIfValidChanged(object sender, ValueEventArgs e)
		{
			if (!(e is TextValueEventArgs tv))
			{
				return;
			}

			UniqueAdapterId = tv.TxtValue;
		}
	}
}
