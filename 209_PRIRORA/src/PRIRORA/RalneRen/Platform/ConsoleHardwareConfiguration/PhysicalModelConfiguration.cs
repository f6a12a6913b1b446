namespace PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration
{
	using PRIRORA.AssignerLib;
	using PRIRORA.NetworkTypes;
	using PRIRORA.Severity;
	using PRIRORA.TempestUtils;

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
			AutoEventAssignerControl control = new AutoEventAssignerControl("TileInfo_HelperCtrl", AssignerRegularity.Secondary, 0, 0);
			control.DisplayChanged += new EventHandler<ValueEventArgs>(this.AssignerControl_DisplayChanged);
			Assigner.TheAssigner.AssignByName(control, "Tile Information", AssignerRegularity.Primary, 0, 0, AssignerFunctionLocation.Left);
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
			// Off a console, and unless a console is being pretended, the model is always A110
			// whatever tiles were reported.
			PhysicalModel newModel = (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole) ? ConvertTileListToPhysicalModel(this._tileListValue) : PhysicalModel.A110;
			// NotSpecified never overwrites the stored model, so a missing or unrecognised tile
			// list keeps the last known model.
			if (newModel != currentModel && newModel != PhysicalModel.NotSpecified)
			{
				_trace.TraceEvent(TraceEventType.Information, 0, "PhysicalModelConfiguration: setting physical model to '{0}'.", newModel);
				this._modelStore.CurPhysicalModel = newModel;
			}
		}

		private void AssignerControl_DisplayChanged(object sender, ValueEventArgs e)
		{
			// If e is not tile-list data, the cached list is cleared to null, and the next update
			// then yields NotSpecified.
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
				return PhysicalModel.NotSpecified;
			}
			PhysicalModel physicalModel = PhysicalModel.NotSpecified;
			// Order matters: the first matching tile type wins. For example, a list with both Eq64
			// and MgTile maps to A160 or A160HC, never A165G. Inserting a check earlier changes
			// the result for consoles that have several of these tiles.
			List<TileType> tileTypes = tileListValue.TileList.Select(tile => tile.TileType).ToList();
			if (tileTypes.Contains(TileType.Eq384))
			{
				// The FaderController64 tile chooses the HC variant only for the Eq384 and Eq64
				// families.
				physicalModel = (tileTypes.Contains(TileType.FaderController64) ? PhysicalModel.A180HC : PhysicalModel.A180);
			}
			else if (tileTypes.Contains(TileType.Eq64))
			{
				physicalModel = (tileTypes.Contains(TileType.FaderController64) ? PhysicalModel.A160HC : PhysicalModel.A160);
			}
			else if (tileTypes.Contains(TileType.Eq))
			{
				physicalModel = PhysicalModel.LargeScribbleStrip;
			}
			else if (tileTypes.Contains(TileType.MgTile))
			{
				physicalModel = PhysicalModel.A165G;
			}
			else if (tileTypes.Contains(TileType.MonitorModuleAMSimplicity) || tileTypes.Contains(TileType.MonitorModuleGseries))
			{
				physicalModel = PhysicalModel.A165GC;
			}
			else if (tileTypes.Contains(TileType.DynamicsPipelineV2))
			{
				physicalModel = PhysicalModel.A165;
			}
			else if (tileTypes.Contains(TileType.MgTileXl))
			{
				physicalModel = PhysicalModel.A165GC;
			}
			else if (tileTypes.Contains(TileType.ViSmTile))
			{
				physicalModel = PhysicalModel.A165;
			}
			else if (tileTypes.Contains(TileType.EqualiserV2))
			{
				physicalModel = PhysicalModel.A120GC;
			}
			else if (tileTypes.Contains(TileType.Equaliser))
			{
				physicalModel = PhysicalModel.A120E;
			}
			else if (tileTypes.Contains(TileType.CoreSection))
			{
				physicalModel = PhysicalModel.Matrix1;
			}
			else if (tileTypes.Contains(TileType.MfEqTile))
			{
				physicalModel = PhysicalModel.W400FM;
			}
			return physicalModel;
		}
	}
}
