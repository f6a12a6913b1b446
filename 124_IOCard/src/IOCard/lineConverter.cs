/*
 * Presents one output pair's source-enable, clock-select and rate-select values as a single
 * RensaviaOutputPairSettings object, backed by three editors keyed by the private enum.
 * FormatProject creates the card's three memory symbols once, registers them with the card and
 * builds one instance per VectorDictionary. Reading RemoveActivator builds a new snapshot on each
 * call, and IncreaseVector writes the fields of an incoming settings object to the editors. Each
 * editor change is sent to ListControl as a settings object holding only that field.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Memory;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

namespace PRIRORA.IOCard
{
	internal class LineConverter : EditorSettings<RensaviaOutputPairSettings>
	{
		/// <summary>
		/// Trace source shared by all pairs; IncreaseVector logs start and stop events, and
		/// RemoveActivator logs each snapshot at Verbose level.
		/// </summary>
		private static readonly SeverityTraceSource variableMap =
			new SeverityTraceSource("IOCard.RensaviaOutputPair", true);

		private readonly Dictionary<MenuStream, ServerEditor> managerPosition;

		private ActionEventArgs keywordsCount;

		private LineConverter(int queryID, VectorDictionary activeFont, Dictionary<MenuStream, ServerEditor> sessionCache)
		:base(queryID, activeFont, sessionCache.Values.ToArray())
		{
			managerPosition = sessionCache;
			OpenMemory();
			keywordsCount = new ActionEventArgs(this);
		}

		internal OptionsSite<bool> ProcessGroup
		{
			get
			{
				return managerPosition[MenuStream.SrcEnable] as OptionsSite<bool>;
			}
		}

		internal OptionsSite<bool> IncreaseToolbox
		{
			get
			{
				return managerPosition[MenuStream.ClockSelect] as OptionsSite<bool>;
			}
		}

		internal OptionsSite<RensaviaOutputPairSettings.Rate> ResolvePath
		{
			get
			{
				return managerPosition[MenuStream.RateSelect] as OptionsSite<RensaviaOutputPairSettings.Rate>;
			}
		}

		public override RensaviaOutputPairSettings RemoveActivator
		{
			get
			{
				if (Disposed)
					return null;
				var settings = new RensaviaOutputPairSettings
				{
					SrcEnabled = ProcessGroup.FormattedValue,
					Clock = PluginSet.DeployCommand(IncreaseToolbox.FormattedValue),
					RateSelection = ResolvePath.FormattedValue
				};
				variableMap.TraceEvent(TraceEventType.Verbose, 0, "{0}.get_Settings returning \"{1}\"", this, settings);
				return settings;
			}
		}

		private void OpenMemory()
		{
			ProcessGroup.ValueUpdated += UpdateTeltanex;
			IncreaseToolbox.ValueUpdated += EnableSelection;
			ResolvePath.ValueUpdated += AttachDeployment;
		}

	public override bool IncreaseVector(RensaviaOutputPairSettings queryID)
		{
			variableMap.TraceEvent(TraceEventType.Start, 0, "{0}.ApplySettings({1})", this, queryID);
			try
			{
				// Early returns still log the stop event, because it sits in the finally block.
				if (Disposed)
					return false;
				if (queryID == null)
					return false;
				// Fields apply in the order source enable, clock, rate, each only when marked set;
				// RequestSet results are ignored and true is returned.
				if (queryID.FieldIsSet(RensaviaOutputPairSettings.Fields.SrcEnabled))
					ProcessGroup.RequestSet(queryID.SrcEnabled);
				if (queryID.FieldIsSet(RensaviaOutputPairSettings.Fields.Clock))
					IncreaseToolbox.RequestSet(PluginSet.AttachFile(queryID.Clock));
				if (queryID.FieldIsSet(RensaviaOutputPairSettings.Fields.RateSelection))
					ResolvePath.RequestSet(queryID.RateSelection);
				return true;
			}
			finally
			{
				variableMap.TraceEvent(TraceEventType.Stop, 0, "{0}.ApplySettings({1})", this, queryID);
			}
		}

		public override string ToString()
		{
			// Prints the editors' raw formatted values, so the clock shows as a bool.
			return string.Format("RensaviaOutputPair [i: {0}] [SRC in: {1}] [clock: {2}] [rate: {3}]", IndexOnCard, ProcessGroup.FormattedValue, IncreaseToolbox.FormattedValue, ResolvePath.FormattedValue);
		}

		private static Dictionary<MenuStream, SymbolToken> CleanClient(FileType queryID)
		{
			// The two bool symbols come from HideClient with different flag pairs, while rate
			// select uses ShowCondition with the enum's default value.
			return
				new Dictionary<MenuStream, SymbolToken>
				{
					{
						MenuStream.SrcEnable,
						queryID.HideClient(MenuStream.SrcEnable.ToString(), BitmapHelper.syncObjectDisposed, true, false)
								},
					{
						MenuStream.ClockSelect,
						queryID.HideClient(MenuStream.ClockSelect.ToString(), BitmapHelper.queryLength, false, false)
					},
					{
						MenuStream.RateSelect,
						queryID.ShowCondition(MenuStream.RateSelect.ToString(), BitmapHelper.reasonEnabled, default(RensaviaOutputPairSettings.Rate))
					}
				};
		}

		internal static LineConverter[] FormatProject(FileType queryID, VectorDictionary[] activeFont)
		{
			var pathInfo = new PathInfo();
			pathInfo.queryID = CleanClient(queryID);
			queryID.EditActivator(pathInfo.queryID.Values);
			// Indexed Select gives each VectorDictionary its array position as the pair's index,
			// and all pairs from one call share the symbol dictionary.
			return activeFont.Select(pathInfo.AttachFile).ToArray();
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					var variableSet = keywordsCount;
					if (variableSet != null)
					{
						variableSet.Dispose();
						// Nulling the field makes a second Dispose skip this release, and the
						// finally block runs the base dispose even if releasing throws.
						keywordsCount = null;
					}
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		private void UpdateTeltanex(object queryID, ParameterValueEventArgs<bool> activeFont)
		{
			var rensaviaOutputPairSettings = new RensaviaOutputPairSettings();
			rensaviaOutputPairSettings.SrcEnabled = activeFont.Value;
			ListControl(rensaviaOutputPairSettings);
		}

		private void EnableSelection(object queryID, ParameterValueEventArgs<bool> activeFont)
		{
			var rensaviaOutputPairSettings = new RensaviaOutputPairSettings();
			rensaviaOutputPairSettings.Clock = PluginSet.DeployCommand(activeFont.Value);
			ListControl(rensaviaOutputPairSettings);
		}

		private void AttachDeployment(object queryID, ParameterValueEventArgs<RensaviaOutputPairSettings.Rate> activeFont)
		{
			var rensaviaOutputPairSettings = new RensaviaOutputPairSettings();
			rensaviaOutputPairSettings.RateSelection = activeFont.Value;
			ListControl(rensaviaOutputPairSettings);
		}

		private enum MenuStream
		{
			SrcEnable,
			ClockSelect,
			RateSelect
		}

		private sealed class PathInfo
		{
			public Dictionary<MenuStream, SymbolToken> queryID;

			internal LineConverter AttachFile(VectorDictionary queryID, int activeFont)
			{
				return new LineConverter(activeFont, queryID, StreamStream.DeployCommand(this.queryID, activeFont));
			}
		}
	}
}
