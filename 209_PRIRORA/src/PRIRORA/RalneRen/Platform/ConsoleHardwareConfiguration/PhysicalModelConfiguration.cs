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
	using System.IO;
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
			Assigner.TheAssigner.AssignByName(control, "Tile Information", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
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
			// Off a console, and unless a console is being pretended, the model is always TempestPC
			// whatever tiles were reported.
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

		/// <summary>
		/// The tile rules ("tile type [+ tile type] = model" a line, '#' starting a comment), which no file of this
		/// version gives in this form: in the config folder (SystemFilePaths.ConfigFileDir), else the copy beside
		/// this assembly.
		/// </summary>
		public const string TileRulesFileName = "PhysicalModelTiles.cfg";

		private static string TileRulesFilePath
		{
			get
			{
				if (SystemFilePaths.ProductFileStructureKnown)
				{
					string configured = Path.Combine(SystemFilePaths.ConfigFileDir, TileRulesFileName);
					if (File.Exists(configured)) return configured;
				}
				return Path.Combine(Path.GetDirectoryName(typeof(PhysicalModelConfiguration).Assembly.Location), TileRulesFileName);
			}
		}

		private static PhysicalModel ConvertTileListToPhysicalModel(TileListValueEventArgs tileListValue)
		{
			if (tileListValue == null)
			{
				return PhysicalModel.Unknown;
			}
			PhysicalModel physicalModel = PhysicalModel.Unknown;
			// Order matters: the first line of the tile rules file whose tile types are all in the
			// list wins, so a line naming an extra tile (L500Master + Lx50Control) must come before
			// the line naming its master tile alone.
			List<TileType> tileTypes = tileListValue.TileList.Select(tile => tile.TileType).ToList();
			foreach (string line in File.ReadAllLines(TileRulesFilePath))
			{
				string[] rule = line.Split('#')[0].Split('=');
				if (rule.Length != 2) continue;
				if (rule[0].Split('+').All(tileType => tileTypes.Contains((TileType)Enum.Parse(typeof(TileType), tileType.Trim()))))
				{
					physicalModel = (PhysicalModel)Enum.Parse(typeof(PhysicalModel), rule[1].Trim());
					break;
				}
			}
			return physicalModel;
		}
	}
}
