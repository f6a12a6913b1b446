#region Using Statements

using System;

using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Assigner;

using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.Platform.SettingsViewer;

#endregion


namespace GraphicsAssigner
{
	/// <summary>
	/// 
	/// Used for swapping the console override per HardwareLayerBank on the VisualLayerBank
	/// 
	/// </summary>
	internal class LayerBankFunctionSwapper
	{
		/// <summary>
		/// 
		/// Constructor
		/// 
		/// </summary>
		/// <param name="index">HardwareLayerBank index</param>
		public LayerBankFunctionSwapper( int index )
		{
			// bankRegular starts as the bank index, and a tile lookup can replace it later.
			this.index = index;
			bankRegular = index;
			priroraHardwareLayerBank = new ControlId( "SelectedLayerBankCtrl", AssignerRegularity.REG_HARDWARE_LAYER_BANK, this.index );

			// Subscribes before the first sync, then applies the current mode straight away, so
			// the bank is assigned from construction on.
			AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ValueChanged += OnAppModeChanged;
			OnAppModeChanged( this, EventArgs.Empty );
		}

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("LayerBankFunctionSwapper", System.Diagnostics.SourceLevels.Information);
		/// <summary>
		/// 
		/// Sets the AppNetMode for the Soundtouch bank
		/// 
		/// </summary>
		private void OnAppModeChanged( object sender, EventArgs e )
		{
			var modeArgs = AppNetworkModeSettingsViewer.TheSettingsViewer.AppModeData.ModeDataValue;

			if ( modeArgs != null )
			{
				// Set the index
				this.connectionIndex = modeArgs.ConnectionIndex;

				// Get the AppNetworkMode for the soundtouch bay
				this.mode = modeArgs.Mode;

				// This logs the function index from the previous assignment, because it is
				// recalculated only afterwards.
				trace.TraceEvent( System.Diagnostics.TraceEventType.Information, 0, "Set AppMode to {0} for bay {1}. Server function index is {2}", modeArgs.Mode, this.index, this.bankFunctionIndex );

				SetHardwareLayerBankFunction();
			}
		}

		public void InitializeForAccessViaTile( int onScreenTileId )
		{
			// Finds the bay regular for a tile. If the tile is unknown, the existing assignment is
			// left untouched.
			int? regularOffset = ConsoleHardwareConfigStore.GetBayRegularFromTileId(onScreenTileId);

			if ( regularOffset == null )
			{
				trace.TraceEvent( System.Diagnostics.TraceEventType.Error, 0, "LayerBankFunctionSwapper: Cannot create for tile with ID 0x{0:x4} as cannot find bay regular!", onScreenTileId );
				return;
			}

			trace.TraceEvent( System.Diagnostics.TraceEventType.Verbose, 0, string.Format( "UpdateTileId bay {0} is assigning {1}", index, regularOffset.Value ) );

			bankRegular = regularOffset.Value;

			SetHardwareLayerBankFunction();
		}

		/// <summary>
		/// Rebuilds the bank assignment from the current mode, connection and bank regular. It runs
		/// on a mode change and on a tile change.
		/// </summary>
		private void SetHardwareLayerBankFunction()
		{
			// The index falls back to 1 when no connection index has been received.
			bankFunctionIndex = connectionIndex ?? 1;

			switch (mode)
			{
				case AppNetworkMode.DeskAndFollow:
					AssignFunctionToHardwareLayerBank(new NetworkFunctionId("LayerBankSetting", AssignerRegularity.REG_HARDWARE_LAYER_BANK, bankRegular, bankFunctionIndex));
					break;

				case AppNetworkMode.Broadcast:
					// Broadcast mode offsets the index by 1000, so connection 2 becomes function
					// index 1002.
					bankFunctionIndex += 1000;
					AssignFunctionToHardwareLayerBank(new NetworkFunctionId("LayerBankSetting", AssignerRegularity.REG_HARDWARE_LAYER_BANK, bankRegular, bankFunctionIndex));
					break;

				default:
					// Any other mode clears the bank by assigning no function.
					TheAssigner.AssignById(priroraHardwareLayerBank, TheAssigner.NoFunction.Id);
					break;
			}
		}

		private void AssignFunctionToHardwareLayerBank(NetworkFunctionId functionId)
		{
			trace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, string.Format("Assigning LayerBankSetting regular {0}, to {1} regular {2}", functionId.Regular, priroraHardwareLayerBank.Name, index));
			TheAssigner.AssignById(priroraHardwareLayerBank, functionId);
		}

		// Hardware_layer_bank regular, since this is not set in an performer event and is held for the life of the console
		private readonly int index;
		private readonly ControlId priroraHardwareLayerBank;

		private int bankRegular;

		// Current AppNetworkMode for the Soundbank
		private AppNetworkMode mode;

		// Current function index used on the hardware layer bank
		private int bankFunctionIndex;

		// Current Index of the connection for communication with the server
		private int? connectionIndex;
	}
}
