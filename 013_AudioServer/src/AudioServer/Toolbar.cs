/*
 * An on/off control for each leg, off by default, whose assigner is a SelectionSet, so an On press
 * can be diverted under the Solo rule there. The constructor builds the legends from the index
 * before it creates the assigner that receives them. Each hardware update traces the value and
 * then calls SaveTemplate with that same index.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;

namespace AudioServer
{
	internal class Toolbar : BoolGenericFunction
	{
		private string[] defaultLegends;
		private readonly int legIndex;
		private readonly ProjectOptions monitoring;

		public Toolbar(string name, AssignerRegularity regularity, int group, int index,
			ProjectOptions options)
			: base(defaultValue, false)
		{
			legIndex = index;
			monitoring = options;
			// For index 3 this gives "Leg3" and "Leg 3"; it must run before SetFunctions, because
			// the SelectionSet takes these legends.
			DefaultLegends = new[] { "Leg" + legIndex, "Leg " + legIndex };

			SetFunctions(
				new SelectionSet(name, regularity, group, index, DefaultLegends, this, options),
				new SnapshotStorageGenericStorage(this, options.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this));
		}

		private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
		public static readonly string[] addressToken = { "" };

		public string[] DefaultLegends
		{
			get { return defaultLegends; }
			// Only the constructor sets this.
			private set { defaultLegends = value; }
		}

		protected override void UpdateHardware()
		{
			ProjectOptions.queryHeader.TraceEvent(TraceEventType.Verbose, 0, "MultiFormatMonitoringMuteFunction: Update Hardware called with value {0}", CurrentBoolValue);

			monitoring.SaveTemplate(legIndex);
		}
	}
}
