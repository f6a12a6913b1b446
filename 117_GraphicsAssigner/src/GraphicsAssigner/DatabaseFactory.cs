/*
 * Keeps one process-wide instance that tracks which EditorSettings function is selected and keeps
 * the assigner's "MasterSelectedPath" function in step with it. The constructor creates one
 * EditorSettings for each regular of each regularity in ShowAssistant. It binds a control to
 * "MasterSelectedPath" and binds one control for each channel tile to "PathSelectToScreenSelect".
 * Selection moves both ways: ExitActivator, called from EditorSettings, updates currentSelected
 * and sends the choice out, and OnDisplayChanged applies a choice arriving from the assigner.
 * SortReference fans tile switch values out to every tile control.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;

namespace GraphicsAssigner
{
	public class DatabaseFactory
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource("MasterSelectedPathBlock", true);

		/// <summary>
		/// Keyed by regularity and regular and filled only in the constructor, so lookups for pairs
		/// outside ShowAssistant always miss.
		/// </summary>
		private readonly Dictionary<RegularAndRegularity, EditorSettings> selectFunctions = new Dictionary<RegularAndRegularity, EditorSettings>();

		private static readonly DatabaseFactory instance = new DatabaseFactory();

		private readonly List<AutoEventAssignerControl> screenSelectControls = new List<AutoEventAssignerControl>();

		private readonly AutoEventAssignerControl selectedPathControl;

		/// <summary>
		/// At most one function is held here, and each time it changes the previous holder's
		/// AddDevice is set false, so at most one shows as on.
		/// </summary>
		private EditorSettings currentSelected;

		/// <summary>
		/// Holds the control from the last channel tile in the loop, while screenSelectControls
		/// holds every one of them.
		/// </summary>
		private readonly AutoEventAssignerControl screenSelectControl;

		private DatabaseFactory()
		{
			foreach (AssignerRegularity regularity in PRIRORA.UIConfig.RegistryManagerServerLayout.ShowAssistant)
			{
				foreach (int regular in regularity.AllRegulars())
				{
					this.selectFunctions[new RegularAndRegularity(regularity, regular)] = this.CreateSelectFunction(regularity, regular);
				}
			}
			this.selectedPathControl = new AutoEventAssignerControl("MasterSelectedPathBlockCtrl", AssignerRegularity.Mapping, 0, 0);
			this.selectedPathControl.DisplayChanged += new EventHandler<ValueEventArgs>(this.OnDisplayChanged);
			this.selectedPathControl.PrepareChanged += new EventHandler<PrepareEventArgs>(this.OnPrepareChanged);
			Assigner.TheAssigner.AssignByName(this.selectedPathControl, "MasterSelectedPath", AssignerRegularity.Database, 0, 0, AssignerFunctionLocation.Library);
			TileConfig[] tileConfigs = ConsoleHardwareConfigStore.GetTileConfigs();
			// Only tiles whose type is a channel tile type get a control, and each is bound to the
			// Category function for that tile's regular.
			foreach (TileConfig tileConfig in tileConfigs.Where(DatabaseFactory.IsChannelTile))
			{
				this.screenSelectControl = new AutoEventAssignerControl("PathSelectScreenSelectCtrl", AssignerRegularity.Mapping, 0, 0);
				this.screenSelectControls.Add(this.screenSelectControl);
				Assigner.TheAssigner.AssignByName(this.screenSelectControl, "PathSelectToScreenSelect", AssignerRegularity.Category, tileConfig.Regular, 0, AssignerFunctionLocation.Library);
			}
		}

		private void OnPrepareChanged(object sender, PrepareEventArgs e)
		{
			// A prepare event re-sends the current selection, and nothing is sent while no
			// function is selected.
			if (this.currentSelected != null)
			{
				this.selectedPathControl.Send(new RegularityRegularValueEventArgs(this.currentSelected.Regularity, this.currentSelected.Regular), true);
			}
		}

		private void OnDisplayChanged(object sender, ValueEventArgs val)
		{
			RegularityRegularValueEventArgs regularValue = val as RegularityRegularValueEventArgs;
			if (regularValue == null)
			{
				return;
			}
			// A None regularity means no selection, so the current function is switched off and
			// cleared.
			if (regularValue.Regularity == AssignerRegularity.None)
			{
				if (this.currentSelected != null)
				{
					this.currentSelected.AddDevice = false;
					this.currentSelected = null;
				}
				return;
			}
			// An unknown pair gives null, which GenerateDockingPane has already traced as an
			// error, and the event is then dropped.
			EditorSettings selected = this.GenerateDockingPane(regularValue.Regularity, regularValue.Regular);
			if (selected == null)
			{
				return;
			}
			selected.AddDevice = true;
			// If the same function arrives again, only its AddDevice is set to true, and that does
			// nothing when it is already true.
			if (this.currentSelected != selected)
			{
				if (this.currentSelected != null)
				{
					this.currentSelected.AddDevice = false;
				}
				this.currentSelected = selected;
			}
		}

		public EditorSettings GenerateDockingPane(AssignerRegularity regularity, int regular)
		{
			EditorSettings selectFunction;
			// On a miss selectFunction stays null and null is returned, for example for a regular
			// outside regularity.AllRegulars().
			if (!this.selectFunctions.TryGetValue(new RegularAndRegularity(regularity, regular), out selectFunction))
			{
				DatabaseFactory.trace.TraceEvent(TraceEventType.Error, 0, "No Selected Function exists for {0} {1}.", new object[]
				{
					regularity,
					regular
				});
			}
			return selectFunction;
		}

		private EditorSettings CreateSelectFunction(AssignerRegularity regularity, int regular)
		{
			EditorSettings result = new EditorSettings("IsMasterSelectedPath", regularity, regular, 0, this, false, 0);
			return result;
		}

		public bool ExitActivator(EditorSettings function, bool selected)
		{
			// Selecting sends the function's pair even when it is already current, and deselecting
			// acts only when the function is the current one, sending None with regular 0.
			if (selected)
			{
				if (this.currentSelected != function)
				{
					EditorSettings previous = this.currentSelected;
					this.currentSelected = function;
					if (previous != null)
					{
						previous.AddDevice = false;
					}
				}
				this.selectedPathControl.Send(new RegularityRegularValueEventArgs(function.Regularity, function.Regular), true);
			}
			else if (this.currentSelected == function)
			{
				this.currentSelected = null;
				this.selectedPathControl.Send(new RegularityRegularValueEventArgs(AssignerRegularity.None, 0), true);
			}
			// The function's own AddDevice is not set here, and the true result lets RemoveOutline
			// go on to set it.
			return true;
		}

		public void SortReference(TileSwitchValueEventArgs tileSwitchValue)
		{
			foreach (AutoEventAssignerControl control in this.screenSelectControls)
			{
				control.Send(tileSwitchValue, true);
			}
		}

		/// <summary>
		/// Returns the single instance created by the static initialiser.
		/// </summary>
		public static DatabaseFactory CleanAddin()
		{
			return DatabaseFactory.instance;
		}

		private static bool IsChannelTile(TileConfig tileConfig)
		{
			return tileConfig.TileType.IsChannelTileType();
		}
	}
}
