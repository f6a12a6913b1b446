using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	/// <summary>
	/// Creates an assigner function for displaying
	/// <see cref="PRIRORA.AudioServer.PathLib.Path.MasterPath"/> and <see cref="PRIRORA.AudioServer.PathLib.Path.SlavePath"/> relationships.
	/// </summary>
	class StreamQueue
	{
		private readonly EditorStream childScope;
		private readonly NetworkTree masterFunction;

		/// <summary>
		/// Initializes a new instance of the <see cref="StreamQueue"/> class.
		/// </summary>
		/// <param name="header">The floor header.</param>
		/// <param name="regularity">The floor regularity.</param>
		/// <param name="format">The DSP Format FloorHeader.</param>
		/// <param name="port">The leg.</param>
		/// <param name="path">The path whose master is shown.</param>
		public StreamQueue(string header, AssignerRegularity regularity, int format, int port, EditorStream path)
		{
			childScope = path;
			masterFunction = new NetworkTree(header, regularity, format, port);
		}

		private void BuildAssistant()
		{
		}

		#region Displaying

		/// <summary>
		/// Sends a control update.
		/// </summary>
		public void FreeCondition()
		{
			var processingBlockForRecommended = childScope.BatchBuildDatabase();
			// A path with no master block sends a null value, so the display shows no master
			// instead of a stale one.
			var recommendedFromClient = processingBlockForRecommended == null ? (int?)null : processingBlockForRecommended.ClearSolution;
			masterFunction.SendToDisplays(new NullableIntValueEventArgs(recommendedFromClient));
		}

		#endregion

		private class NetworkTree : AssignerFunction
		{
			public NetworkTree(string header, AssignerRegularity regularity, int format, int port)
				: base(header, regularity, format, port, DisplayAs.SelectionMessagePopup_TextSelection, 
					   new NullableIntValueEventArgs(), InputValidity.TextOnly, OutputValidity.Matching, DisplayUnits.Ordinal, LedColourType.Standard, true)
			{
				AddLegends(NetworkLegends);
			}

			private static readonly string[] NetworkLegends = new[] { "Master" };

			protected override void Input(ValueEventArgs resource)
			{
				 // This function is display only; any panel input is just logged.
				 OptionsStack.queryHeader.TraceEvent(TraceEventType.Error, 0, "SlavePathMasterFunction received Input {0}", resource);
			}
		}
	}
}
