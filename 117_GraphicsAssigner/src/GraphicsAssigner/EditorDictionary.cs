/*
 * Manages layer and bank selection for one screen tile. The constructor builds the next/previous
 * layer switches, the layer colour LED, the cue display, one PaneContext per bank and the position
 * outputs, then calls ChangeDrive to choose the first current and called layer and bank.
 * Next/previous and EditConfig move only m_currentLayer, which is the layer being browsed, and
 * refresh the cue and bank displays. ChangeDomain and ChangeDrive move m_calledLayer and
 * m_calledBank, which is the bank on the tile, update its BankOnTile flag and publish its layer
 * position. ReplacePage routes selection requests according to the connectivity mode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.Severity;
using Project;
using PRIRORA.UIConfig;
using ConnectivityDiscovery;

namespace GraphicsAssigner
{
	public class EditorDictionary
	{
		/// <summary>
		/// Last inverse state sent to the cue display, so ChangePane can skip sending the same
		/// state twice.
		/// </summary>
		private bool m_inverseDisplay;
		private readonly int m_screenIndex;
		private readonly int m_tileNumber;
		private readonly ActivatorLoader m_layerBankAssigner;
		private readonly DeploymentSite m_layerCue;
		private readonly ReadonlyLedAssignerFunction m_layerColorLed;
		private readonly EventTriggerSwitchAssignerFunction m_nextLayer;
		private readonly EventTriggerSwitchAssignerFunction m_prevLayer;
		/// <summary>
		/// The layer being browsed with the next and previous switches; it can differ from
		/// m_calledLayer until a bank of it is called. Null until ChangeDrive finds at least one
		/// layer.
		/// </summary>
		private LayerMetadata m_currentLayer;
		/// <summary>
		/// Together with m_calledBank, marks the bank currently on the tile; this is the pair that
		/// SendLayerPosition and OnBankToScreen publish.
		/// </summary>
		private LayerMetadata m_calledLayer;
		private readonly ImageEditor m_bankToScreen;
		private readonly PaneContext[] m_banks;
		private readonly Resource m_layerPosition;
		/// <summary>
		/// Static, so every instance shares it; only the first constructor creates it.
		/// </summary>
		private static ToolboxSerializer s_screenLayerPosition;
		private BankMetadata m_calledBank;
		private readonly WindowSet m_windowSet;
		private readonly VectorSet m_vectorSet;
		public readonly VectorSerializer idInitialized;
		private OptionsService m_connectivityMode;
		private readonly AutoEventAssignerControl m_layerBankSelectionCtrl;

		private static readonly SeverityTraceSource s_trace = new SeverityTraceSource( "LayerSelectionBlock", true );
		/// <summary>
		/// Cached event args reused by ChangePane instead of allocating one on every toggle.
		/// </summary>
		private static readonly InverseLcdBitmapDisplayValueEventArgs s_inverseOn = new InverseLcdBitmapDisplayValueEventArgs( true );
		private static readonly InverseLcdBitmapDisplayValueEventArgs s_inverseOff = new InverseLcdBitmapDisplayValueEventArgs( false );

		public EditorDictionary(ActivatorLoader layerBankAssigner, int screenIndex)
		{
			m_layerBankAssigner = layerBankAssigner;
			m_screenIndex = screenIndex;

			// The tile number is the DisableStub result plus one and is passed to every assigner
			// function and display built below.
			m_tileNumber = USBTiles.ResourceTreePaneSite.DisableStub( screenIndex ) + 1;
			m_nextLayer = new EventTriggerSwitchAssignerFunction("NextLayer", AssignerRegularity.FirstDisplay, m_tileNumber, 0, new String[] {"Next"},
				new Action( OnNextLayer ), LedStatus.Green, LedStatus.Off );
			m_prevLayer = new EventTriggerSwitchAssignerFunction("PrevLayer", AssignerRegularity.FirstDisplay, m_tileNumber, 0, new String[] {"Prev"},
				new Action( OnPrevLayer ), LedStatus.Green, LedStatus.Off );

			SwapMetaData switchMetadata = layerBankAssigner.DeletePackage(screenIndex);
			// switchMetadata is passed by ref, so the VectorSerializer constructor can change the
			// caller's copy.
			idInitialized = new VectorSerializer( this, m_tileNumber, ref switchMetadata );

			// Layer banks screen
			m_bankToScreen = new ImageEditor("BankToScreen", m_tileNumber, AssignerRegularity.FirstDisplay, 0, false, false, LedColourType.Normal);
			m_bankToScreen.AddLegend("Screen");
			m_bankToScreen.messageMap += new ConditionHelper( OnBankToScreen );		// callback function to get called before a ModalScreen
															// requests an update of its legends and vari-labels.
			m_windowSet = new WindowSet( m_tileNumber, m_layerBankAssigner );
			m_vectorSet = new VectorSet( m_tileNumber, screenIndex, m_bankToScreen );
			m_layerCue = new DeploymentSite( m_tileNumber );

			m_layerColorLed = new ReadonlyLedAssignerFunction("LayerColor", AssignerRegularity.FirstDisplay, m_tileNumber, 0, LedStatus.Off);
	
			// The bank count is the inclusive size of the PdaEmu range. For example, Min 1 and Max
			// 4 give 4 - 1 + 1 = 4 banks. The assert checks this against DisableStub(-1).
			int bankCount = AssignerRegularityHelper.Max(AssignerRegularity.PdaEmu) - AssignerRegularityHelper.Min(AssignerRegularity.PdaEmu) + 1;
			Debug.Assert(bankCount == USBTiles.ResourceTreePaneSite.DisableStub(-1));

			m_banks = new PaneContext[bankCount];
			for (int bankIndex = 0; bankIndex < bankCount; ++bankIndex)
			{
				// Banks are numbered from 1, so bank N lives at m_banks[N - 1]; UpdateBankDisplays
				// relies on this mapping.
				m_banks[bankIndex] = new PaneContext(this, m_tileNumber, bankIndex + 1);
			}

			m_layerPosition = new Resource( m_tileNumber );

			if (s_screenLayerPosition == null)
			{
				s_screenLayerPosition = new ToolboxSerializer( 1 );
			}

			m_layerBankSelectionCtrl = new AutoEventAssignerControl("LayerSelectionCtrl", AssignerRegularity.FirstDisplay, m_tileNumber, 0);
			m_layerBankSelectionCtrl.DisplayChanged += OnLayerBankSelectionChanged;

			// assign the new function for the active layer bank
			Assigner.TheAssigner.AssignByName(
				"LayerSelectionCtrl", AssignerRegularity.FirstDisplay, m_tileNumber, 0, AssignerControlLocation.TileTopSecondary,
				"LayerBankSetting", AssignerRegularity.FirstDisplay, m_tileNumber, 0, AssignerFunctionLocation.TileMiddle );

			// The current mode is applied first, so m_connectivityMode is already set before
			// ReplacePage or OnLayerBankSelectionChanged compare it.
			OnConnectivityModeChanged( Singleton<StubSerializer>.Instance.CopyAssembly );
			Singleton<StubSerializer>.Instance.DisposeNode( OnConnectivityModeChanged );

			// Runs last, because it drives the controls, LEDs and bank panes created above.
			ChangeDrive();
		}
	
		public int NavigateActivator { get { return m_screenIndex; } }

		/// <summary>
		/// Queries idInitialized for the current layer and the given bank, using the same call that
		/// SelectLayerBank uses.
		/// </summary>
		public bool HideMemory(int bank)
		{
			return idInitialized.ToggleConnection(m_currentLayer.LayerId, bank);
		}

		/// <summary>
		/// The state of the bank on the tile is stored through ClearTextFile before idInitialized
		/// disconnects the requested bank of the current layer.
		/// </summary>
		public void ExtractPartition(int bank)
		{
			if (m_calledLayer != null && m_calledBank != null)
			{
				ClearTextFile(m_calledLayer.LayerId, m_calledBank.BankNumber);
			}
			
			idInitialized.DisconnectBookmark(m_currentLayer.LayerId, bank);
			
			m_layerBankAssigner.DeployPlugin();
		}

		public void SearchPath()
		{
			idInitialized.DisableNode();
			
			m_layerBankAssigner.DeployPlugin();
		}

		public void ShowDockingPane()
		{
			idInitialized.Exit();
		}
		/// <summary>
		/// Does nothing when no layer has been called. The Temporary test looks at m_calledLayer,
		/// not at the layer named by layerId.
		/// </summary>
		public void ClearTextFile(string layerId, int bank)
		{
			if (m_calledLayer == null)
			{
				return;
			}

			// Do not add the stored state if the current layer is a 'one-shot'
			if (m_calledLayer.LayerType != LayerType.Temporary)
			{
				idInitialized.UncheckAddin(layerId, bank);
				m_layerBankAssigner.DeployPlugin();

				s_trace.TraceEvent( TraceEventType.Information, 0, "Storing Layer:{0}, bank;{1}",
					layerId, bank );
			}
		}

		private void OnConnectivityModeChanged( OptionsService mode )
		{
			m_connectivityMode = mode;
		}
		/// <summary>
		/// Converts the called bank number to a 0-based position in steps of 12, for example bank 3
		/// gives (3 - 1) * 12 = 24. It falls back to 0 when there is no bank or its number is below
		/// 1. The screen is switched through RegisterAspect and true is returned even when no layer
		/// has been called.
		/// </summary>
		private bool OnBankToScreen( ImageEditor sender, bool forceUpdate )
		{
			if (m_calledLayer != null)
			{
				int activeBank;
				// bank index passed to layer is starting with 0, not 1
				if ((m_calledBank != null) && (m_calledBank.BankNumber >= 1))
				{
					activeBank = (m_calledBank.BankNumber - 1) * 12;
				}
				else
				{
					s_trace.TraceEvent( TraceEventType.Information, 0, "BankToScreen: m_calledBank is null or < 1");
					activeBank = 0;
				}

				s_trace.TraceEvent( TraceEventType.Information, 0, "BankToScreen: calling layer:{0} bank index: {1}",
					m_calledLayer.LayerId , activeBank);
				s_screenLayerPosition.SendToDisplays( new LayerPositionValueEventArgs( m_calledLayer.LayerId, activeBank ) );
			}
			else
			{
				s_trace.TraceEvent( TraceEventType.Information, 0, "BankToScreen: m_calledLayer is null");
			}

			m_layerBankAssigner.RegisterAspect( m_screenIndex );	// switch screens
		
			return true;
		}

		internal void DeployMenuItem()
		{
			// With ListDialog false, SendLayerPosition stops forwarding positions to the shared
			// s_screenLayerPosition.
			m_bankToScreen.ListDialog = false;
		}

		private void OnNextLayer()
		{
			ChangeLayerByOffset( 1 );
		}

		private void OnPrevLayer()
		{
			ChangeLayerByOffset( -1 );
		}
		/// <summary>
		/// Compares by reference and returns -1 when m_currentLayer is not in the list, including
		/// when it is null.
		/// </summary>
		private int IndexOfCurrentLayer( List<LayerMetadata> layers )
		{
			for ( int i = 0; i < layers.Count; ++i )
			{
				if ( m_currentLayer == layers[i] )
				{
					return i;
				}
			}
			return -1;
		}
		/// <summary>
		/// Only layers with DisconnectServer false are searched, so an id that belongs to a
		/// temporary layer fails with a trace and leaves the current layer unchanged. The called
		/// bank is not touched here.
		/// </summary>
		internal void EditConfig( string layerId )
		{
			List<LayerMetadata> layers = m_layerBankAssigner.SelectDeployment( m_screenIndex );
			if ( layers.Count == 0 )
			{
				return;
			}

			List<LayerMetadata> realLayers = layers.Where( obj => !obj.DisconnectServer ) // no temp layers
				.ToList();
			for ( int i = 0; i < realLayers.Count; ++i )
			{
				LayerMetadata layer = realLayers[i];
				if ( layer.LayerId == layerId )
				{
					m_currentLayer = layer;
					LayerCueEventArgs cueLayers = CreateCueArgs( realLayers, i );
					UpdateLayerControls( cueLayers );
					UpdateBankDisplays();
					return;
				}
			}
			s_trace.TraceEvent( TraceEventType.Information, 0, "Unable to change to requested layer: {0}", layerId );
		}
		private void ChangeLayerByOffset( int offset )
		{
			List<LayerMetadata> layers = m_layerBankAssigner.SelectDeployment( m_screenIndex );
			if ( layers.Count == 0 )
			{
				return;
			}

			List<LayerMetadata> realLayers = layers
				.Where( obj => !obj.DisconnectServer )		// no temp layers
				.ToList();
			LayerCueEventArgs cueArgs;
			// When every layer is temporary, the first one becomes current and the cue shows only
			// that layer.
			if ( realLayers.Count == 0 )	// all the layers are temp
			{
				m_currentLayer = layers[0];
				cueArgs = CreateCueArgs( layers, 0 );
			}
			else
			{
				int iLayer = IndexOfCurrentLayer( realLayers );
				// If the current layer is not found, iLayer is -1, so an offset of +1 lands on
				// index 0 and -1 asks LoadMenuItem for -2.
				int positionIndex = Utils.ActivityDesignerPaneSite.LoadMenuItem( iLayer + offset, 0, realLayers.Count - 1 );	// select index as a circular list

				m_currentLayer = realLayers[ positionIndex ];
				cueArgs = CreateCueArgs( realLayers, positionIndex);

				s_trace.TraceEvent( TraceEventType.Information, 0, "ChangeLayerByOffset: changing to layer index {0}, name {1}", positionIndex, m_currentLayer.LayerName );
			}

			UpdateLayerControls( cueArgs );

			UpdateBankDisplays();
		}

		internal void ChangeDrive()
		{
			List<LayerMetadata> layers = m_layerBankAssigner.SelectDeployment( m_screenIndex );
			if ( layers.Count == 0 )
			{
				return;
			}

			// Saved so that DeployPlugin runs at the end only if the called bank actually changed.
			BankMetadata previousBank = m_calledBank;

			List<LayerMetadata> realLayers = layers.Where( obj => !obj.DisconnectServer )		// no temp layers
				.ToList();
			LayerCueEventArgs cueArgs;
			if (realLayers.Count == 0)		// all the layers are temp
			{
				m_currentLayer = layers[0];
				cueArgs = CreateCueArgs( layers, 0 );
			}
			else
			{
				int iLayerInList = IndexOfCurrentLayer( realLayers );	// the index of the preferred layer in the sorted guiLayers list
				
				// A layer with AttachContext is preferred when the current layer is missing from
				// the list or has DisconnectServer set.
				if ( iLayerInList == -1 || m_currentLayer.DisconnectServer)
				{
					for ( int iLayer = 0; iLayer < realLayers.Count; ++iLayer )
					{
						if ( realLayers[iLayer].AttachContext )
						{
							iLayerInList = iLayer;
							m_currentLayer = realLayers[iLayer];
							break;
						}
					}
				}

				// Reached only when no layer has AttachContext. Every entry in realLayers already
				// has DisconnectServer false, so this loop settles on the first one.
				if ( iLayerInList == -1)
				{
					for (int iLayer = 0; iLayer < realLayers.Count; ++iLayer)		// no default layers => find a regular layer
					{
						if (!realLayers[iLayer].DisconnectServer)
						{
							iLayerInList = iLayer;
							m_currentLayer = realLayers[iLayer];
							break;
						}
					}
				}

				cueArgs = CreateCueArgs( realLayers, iLayerInList );
			}

			UpdateLayerControls( cueArgs );

			// Update master banks.
			bool foundBank = false;

			// The break leaves only the inner loop. Each layer's first flagged bank becomes the
			// called bank in turn, so the last layer in the list that has a flagged bank wins.
			foreach (LayerMetadata layer in layers)
			{
				List<BankMetadata> layerBanks = layer.Banks;
				foreach (BankMetadata bank in layerBanks.Where( onTile => onTile.BankOnTile ))
				{
					foundBank = true;
					// The previously called bank may be unflagged only if this layer is not
					// Temporary, or if the called layer is itself Temporary.
					bool canClear = (layer.LayerType != LayerType.Temporary || (m_calledLayer != null && m_calledLayer.LayerType == LayerType.Temporary));
					if (m_calledBank != null && bank != m_calledBank)               // clear bank only if no other layer will refer to it (i.e. non-temporary)
					{
						if (canClear)
						{
							m_calledBank.BankOnTile = false;
						}
					}
					m_calledLayer = layer;
					m_calledBank = bank;
					break;
				}
			}

			// If no bank is flagged, the first bank of the current layer is called. m_currentLayer
			// is set by this point because the layer list is non-empty.
			if ( !foundBank )
			{
				m_calledLayer = m_currentLayer;
				m_calledBank = m_currentLayer.Banks[0];
				m_calledBank.BankOnTile = true;
			}

			// Blank the rest of the layer banks.
			List<LayerMetadata> allLayers = layers;
			// After this pass, m_calledBank is the only bank in the list with BankOnTile set.
			List<BankMetadata> banksOnTile = allLayers.SelectMany( obj => obj.Banks.Where( onTile => onTile.BankOnTile ) )
				.ToList();
			foreach (BankMetadata bank in banksOnTile.Where( other => other != m_calledBank ))
			{
				bank.BankOnTile = false;
			}

			idInitialized.ChangeMethod( true );

			UpdateBankDisplays();
			SendLayerPosition();

			// Reference comparison: calling the same bank again does not trigger DeployPlugin.
			if (m_calledBank != previousBank)
			{
				m_layerBankAssigner.DeployPlugin();
			}
		}

		private void UpdateLayerControls( LayerCueEventArgs cueArgs )
		{
			if (m_currentLayer == null || cueArgs == null)
			{
				return;
			}

			// Change the LEDs and the legends of the layer selection/activation
			// buttons.

			if (cueArgs.LayerNames.Count < 2)
			{
				m_nextLayer.SetValidity( false );
				m_prevLayer.SetValidity( false );
			}
			else
			{
				m_nextLayer.SetValidity( true );
				m_prevLayer.SetValidity( true );
			}

			m_layerColorLed.SendToDisplays( new LedValueEventArgs(LedStatus.Green, m_currentLayer.LayerColour, LedColourType.Normal));
			m_layerCue.SendToDisplays( cueArgs );
		}
		private void UpdateBankDisplays()
		{
			if (m_currentLayer == null)
			{
				return;
			}

			// Only the called bank can get CleanTextFile(true), and only when it does not need
			// RebuildStore or the layer is Temporary. If the called bank belongs to another layer,
			// every pane here gets false.
			foreach (BankMetadata bank in m_currentLayer.Banks)
			{
				PaneContext currentBank = m_banks[bank.BankNumber - 1];
				bool temp = (m_currentLayer.LayerType == LayerType.Temporary);
				if (bank == m_calledBank)
				{
					if (!bank.RebuildStore || temp)
					{
						currentBank.FindDockingPane( bank.BankColour, bank.BankName, temp );
						currentBank.CleanTextFile( true );
					}
					else
					{
						currentBank.ChangeMethod( false );
						currentBank.CleanTextFile( false );
					}
				}
				else
				{
					if (bank.RebuildStore)
					{
						currentBank.ChangeMethod( temp );
					}
					else
					{
						currentBank.FindDockingPane( bank.BankColour, bank.BankName, temp );
					}

					currentBank.CleanTextFile( false );
				}
			}
		}
		private void SendLayerPosition()
		{
			if (m_calledLayer == null || m_calledBank == null)
			{
				return;
			}

			// Uses the same (BankNumber - 1) * 12 position as OnBankToScreen.
			LayerPositionValueEventArgs position = new LayerPositionValueEventArgs( m_calledLayer.LayerId, (m_calledBank.BankNumber - 1) * 12 );
			m_layerPosition.SendToDisplays( position );

			if (m_bankToScreen.ListDialog)
			{
				s_screenLayerPosition.SendToDisplays( position );
			}
		}
		internal void ReplacePage( int bank )
		{
			ReplacePage( m_currentLayer.LayerId, bank );
		}
		internal void ReplacePage( string layerId, int bank )
		{
			LayerBankEventArgs eventArgs = new LayerBankEventArgs(layerId, bank);

			// In Offline mode the request is sent through the selection control instead of being
			// applied directly.
			if(m_connectivityMode == OptionsService.Offline)
			{
				m_layerBankSelectionCtrl.Send( eventArgs );
				return;
			}
			SelectLayerBank( eventArgs );
		}
		private void OnLayerBankSelectionChanged( object sender, ValueEventArgs e )
		{
			LayerBankEventArgs eventArgs = e as LayerBankEventArgs;

			// Ignores values that are not LayerBankEventArgs, and ignores everything while in SMTP
			// mode.
			if(eventArgs == null || m_connectivityMode == OptionsService.SMTP)
			{
				return;
			}

			SelectLayerBank(eventArgs);
		}
		private void SelectLayerBank( LayerBankEventArgs layerBank )
		{
			s_trace.TraceEvent( TraceEventType.Verbose, 0, "m_layerBankSelectionCtrl_DisplayChanged {0} {1}", layerBank.LayerId, layerBank.BankIndex );

			// When ToggleConnection returns false, UnregisterProcess is reset, so the block below
			// stores the requested bank's state.
			if (!idInitialized.ToggleConnection(layerBank.LayerId, layerBank.BankIndex))
			{
				idInitialized.UnregisterProcess = false;
			}

			// restore the last active state of the requested layer bank.
			// If the last active state of the requested layer is unknown,
			// use its current state.

			if ( !idInitialized.UnregisterProcess)
			{
				ClearTextFile( layerBank.LayerId, layerBank.BankIndex );
			}
			// The order matters: store the state first, then move the current layer, then call the
			// bank. If EditConfig cannot find the layer, ChangeDomain works on whatever layer was
			// already current.
			EditConfig( layerBank.LayerId );

			ChangeDomain( layerBank.BankIndex );
		}

		internal void ChangeDomain( int bankNumber )
		{
			if (m_currentLayer == null)
			{
				return;
			}

			s_trace.TraceEvent( TraceEventType.Information, 0, "CallBank {0}", bankNumber );

			// Only a bank of the current layer with the matching number and RebuildStore false can
			// be called; if there is none, nothing changes and nothing is deployed.
			foreach (BankMetadata bank in m_currentLayer.Banks.Where( candidate => candidate.BankNumber == bankNumber && !candidate.RebuildStore ))
			{
				// The old bank is cleared before the new one is flagged. If both are the same
				// bank, it stays flagged.
				if (m_calledBank != null)
				{
					m_calledBank.BankOnTile = false;
				}
				bank.BankOnTile = true;
				m_calledBank = bank;
				m_calledLayer = m_currentLayer;
				UpdateBankDisplays();
				SendLayerPosition();
				m_layerBankAssigner.DeployPlugin();
				break;
			}
		}

		/// <summary>
		/// Builds a window of up to three names around the cued index. For example, with 5 layers,
		/// index 4 gives names 2, 3, 4 at position 2, and index 2 gives names 1, 2, 3 at position
		/// 1. An empty list fails the index check and gets an empty cue.
		/// </summary>
		private LayerCueEventArgs CreateCueArgs( List<LayerMetadata> layers, int cuedLayerIndex )
		{
			if (layers == null)
			{
				s_trace.TraceEvent( TraceEventType.Error, 0, "null layer list" );
				return new LayerCueEventArgs( new List<string>(), 0 );
			}

			if ((cuedLayerIndex < 0) || (cuedLayerIndex >= layers.Count))
			{
				s_trace.TraceEvent( TraceEventType.Error, 0, "CreateCueArgs() invalid cuedLayerIndex {0}, size of layers list {1}",
					cuedLayerIndex, layers.Count );
				return new LayerCueEventArgs( new List<string>(), 0 );
			}
			else if ( layers.Count == 0 )
			{
				return new LayerCueEventArgs( new List<string>(), 0 );
			}

			// no layers => all temp
			if (layers.All( obj => obj.DisconnectServer ))
			{
				if ( layers[0].LayerType == LayerType.Temporary )
				{
					List<string> tempLayerNames = new List<string>();
					tempLayerNames.Add(layers[0].LayerName);
					return new LayerCueEventArgs(tempLayerNames, 0);
				}
				else
				{
					return new LayerCueEventArgs( new List<string>(), 0 );
				}
			}

			// Boundary conditions are handled separately.

			List<string> layerNames = new List<string>();
			int cuedPosition = -1;

			if ( layers.Count >= 3 )
			{
				if ( cuedLayerIndex == 0 )
				{
					layerNames.Add( layers[0].LayerName );
					layerNames.Add( layers[1].LayerName );
					layerNames.Add( layers[2].LayerName );
					cuedPosition = 0;
				}
				else if ( cuedLayerIndex == layers.Count - 1 )
				{
					layerNames.Add( layers[layers.Count - 3].LayerName );
					layerNames.Add( layers[layers.Count - 2].LayerName );
					layerNames.Add( layers[layers.Count - 1].LayerName );
					cuedPosition = 2;
				}
				else
				{
					layerNames.Add( layers[cuedLayerIndex - 1].LayerName );
					layerNames.Add( layers[cuedLayerIndex].LayerName );
					layerNames.Add( layers[cuedLayerIndex + 1].LayerName );
					cuedPosition = 1;
				}
			}
			else if ( layers.Count == 2 )
			{
				layerNames.Add( layers[0].LayerName );
				layerNames.Add( layers[1].LayerName );
				cuedPosition = cuedLayerIndex == 0 ? 0 : 1;
			}
			else		// layers.Count == 1
			{
				layerNames.Add( layers[0].LayerName );
				cuedPosition = 0;
			}
			return new LayerCueEventArgs( layerNames, cuedPosition );
		}

		public void UncheckProject()
		{
			m_bankToScreen.SortPartition( true );
		}
		/// <summary>
		/// Sends the inverse state to the cue display only when it differs from the last one sent.
		/// </summary>
		public void ChangePane( bool inverse )
		{
			if ( m_inverseDisplay == inverse )
			{
				return;
			}

			m_inverseDisplay = inverse;
			m_layerCue.SendToDisplays( m_inverseDisplay ? s_inverseOn : s_inverseOff );
		}

		/// <summary>
		/// Passes the enabled flag to every bank pane, whether or not that bank belongs to the
		/// current layer.
		/// </summary>
		public void SearchPackage( bool enabled )
		{
			foreach ( PaneContext bank in m_banks )
			{
				bank.DisableNode( enabled );
			}
		}
	}
}
