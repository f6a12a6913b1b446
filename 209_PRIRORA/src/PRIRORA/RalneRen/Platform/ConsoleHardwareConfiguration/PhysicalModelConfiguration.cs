namespace PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration
{
	using PRIRORA.AssignerLib;
	using PRIRORA.NetworkTypes;
	using PRIRORA.Severity;
	using PRIRORA.TempestUtils;
	using PRIRORA.UtilsLib;

	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;

	public class PhysicalModelConfiguration
	{
		private static readonly SeverityTraceSource _trace = new SeverityTraceSource(nameof(PhysicalModelConfiguration), SourceLevels.Information);
		private readonly IPhysicalModelStore _modelStore;
		private TileListValueEventArgs _tileListValue;
		private bool _useEvent;

		public PhysicalModelConfiguration(IPhysicalModelStore modelStore)
		{
			this._modelStore = modelStore;
			// The helper control is registered with the assigner so that tile list updates reach
			// AssignerControl_DisplayChanged.
			AutoEventAssignerControl control = new AutoEventAssignerControl("TileInfo_HelperCtrl", AssignerRegularity.PerAutomatic, 0, 0);
			control.DisplayChanged += new EventHandler<ValueEventArgs>(this.AssignerControl_DisplayChanged);
			Assigner.TheAssigner.AssignByName(control, "Tile Information", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
		}

		public void ConsoleStorageGenericStorage_InitialisedFromFile()
		{
			// Until the stored configuration has loaded, tile updates are only cached. From here
			// on each update recalculates the model straight away.
			this._useEvent = true;
			this.UpdatePhysicalModel();
		}

		private void UpdatePhysicalModel()
		{
			PhysicalModel currentModel = this._modelStore.CurPhysicalModel;
			// Off a console, and unless a console is being pretended, the model is always the PC
			// model whatever tiles were reported.
			PhysicalModel newModel = (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole) ? ConvertTileListToPhysicalModel(this._tileListValue) : PhysicalModel.TempestPC;
			// Unknown never overwrites the stored model, so a missing or unrecognised tile
			// list keeps the last known model.
			if (newModel != currentModel && newModel != PhysicalModel.Unknown)
			{
				_trace.TraceEvent(TraceEventType.Information, 0, "PhysicalModelConfiguration: setting physical model to '{0}'.", newModel);
				this._modelStore.CurPhysicalModel = newModel;
			}
		}

		private void AssignerControl_DisplayChanged(object sender, ValueEventArgs e)
		{
			// If e is not tile-list data, the cached list is cleared to null, and the next update
			// then yields Unknown.
			this._tileListValue = e as TileListValueEventArgs;
			if (this._useEvent)
			{
				this.UpdatePhysicalModel();
			}
		}

		private static PhysicalModel ConvertTileListToPhysicalModel(TileListValueEventArgs tileListValue)
		{
			if (tileListValue == null)
			{
				return PhysicalModel.Unknown;
			}
			PhysicalModel physicalModel = PhysicalModel.Unknown;
			// Order matters: the first matching master tile wins. For example, a list with both an
			// expander and an L500 master tile maps to LiveExpander. Inserting a check earlier
			// changes the result for consoles that have several of these tiles.
			List<TileType> tileTypes = tileListValue.TileList.Select(tile => tile.TileType).ToList();
			if (tileTypes.Contains(TileType.LiveExpander))
			{
				physicalModel = PhysicalModel.LiveExpander;
			}
			else if (tileTypes.Contains(TileType.L500Master))
			{
				// The Lx50 control tile chooses the x50 variant only for the L500 and L300
				// families.
				physicalModel = (tileTypes.Contains(TileType.Lx50Control) ? PhysicalModel.L550 : PhysicalModel.L500L500Plus);
			}
			else if (tileTypes.Contains(TileType.L200Master))
			{
				physicalModel = PhysicalModel.L200;
			}
			else if (tileTypes.Contains(TileType.L300Master))
			{
				physicalModel = (tileTypes.Contains(TileType.Lx50Control) ? PhysicalModel.L350 : PhysicalModel.L300);
			}
			else if (tileTypes.Contains(TileType.L100Master))
			{
				physicalModel = PhysicalModel.L100;
			}
			else if (tileTypes.Contains(TileType.L450Master))
			{
				physicalModel = PhysicalModel.L450;
			}
			else if (tileTypes.Contains(TileType.L650Master))
			{
				physicalModel = PhysicalModel.L650;
			}
			return physicalModel;
		}
	}
}
