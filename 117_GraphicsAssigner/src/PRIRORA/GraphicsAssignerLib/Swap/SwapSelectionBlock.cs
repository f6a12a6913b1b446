using System.Collections.Generic;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib.Swap
{
	/// <summary>
	/// One swap button pair per bay: toggles between the stored original and swapped layer/bank,
	/// and lights only while swapped.
	/// </summary>
	public class SwapSelectionBlock
	{
		public SwapSelectionBlock( LayerSelectionBlock layerSelectionBlock, int bayNumber, ref SwapMetaData swapMetaData )
		{

			LayerSelectionBlock = layerSelectionBlock;
			// Every instance is kept in a static list for the class lifetime so SwapAll can reach
			// all bays.
			allBlocks.Add(this);
			// Changes to the metadata here go to the object passed in, so they are visible to
			// whoever holds the same SwapMetaData.
			m_swapMetaData = swapMetaData;

			swapBank = new EventTriggerSwitchAssignerFunction( "CallSwapBank",
				AssignerRegularity.PerBay, bayNumber, 0, new[] { "SWAP" }, ToggleSwap, null, null, LedStatus.Off, LedColourType.Red );

			swapAll = new PressReleaseFunction( "CallSwapAllTiles",
				AssignerRegularity.PerBay, bayNumber, 0 ) { OnPressed = SwapAll };

			// Both functions start invalid and unlit until a swap target is assigned.
			SetSwapButtonState( false );
		}

		private readonly LayerSelectionBlock LayerSelectionBlock;

		private static readonly List<SwapSelectionBlock> allBlocks = new List<SwapSelectionBlock>();

		private void ToggleSwap()
		{
			SetSwapped( !InSwapMode );
		}

		private void SwapAll()
		{
			// This block flips first, and every block including this one then copies its new
			// state; SetSwapped returns early for blocks already in that state.
			ToggleSwap();
			foreach( SwapSelectionBlock block in allBlocks )
			{
				block.SetSwapped( InSwapMode );
			}
		}

		//Call this when swapping tiles using physical control
		public void ClearSwapButton()
		{
			m_swapMetaData.SwappedLayerId = null;
			m_swapMetaData.SwappedBankRegular = -1;
			SetSwapButtonState( false );
		}

		public void SetSwapButtonState( bool isEnabled )
		{
			if( isEnabled )
			{
				// Enabling is refused while no swapped layer is stored, so a button never offers a
				// swap with nowhere to go.
				var enableState = !string.IsNullOrEmpty( m_swapMetaData.SwappedLayerId );
				swapBank.SetValidity( enableState );
				swapAll.SetValidity( enableState );
			}
			else
			{
				swapBank.SetValidity( false );
				swapAll.SetValidity( false );
			}
			UpdateDisplays();
		}

		private readonly EventTriggerSwitchAssignerFunction swapBank;
		private readonly PressReleaseFunction swapAll;

		private readonly SwapMetaData m_swapMetaData;
		private static readonly LedValueEventArgs colorBlinking = LedValueEventArgs.Create( LedStatus.Flash, LedColourType.Yellow, LedColourType.Red );

		private static readonly LedValueEventArgs colorEnabled = LedValueEventArgs.Create( LedStatus.On, LedColourType.Yellow, LedColourType.Red );

		private static readonly LedValueEventArgs colorOff = LedValueEventArgs.Off;



		private void UpdateDisplays()
		{

			swapBank.SendToDisplays( m_swapMetaData.IsSwapped ? (ValueEventArgs) colorEnabled : colorOff );
			swapAll.SendToDisplays( m_swapMetaData.IsSwapped ? (ValueEventArgs) colorEnabled : colorOff );
		}

		private void SetSwapped( bool isInSwap )
		{
			// A no-op when the state is unchanged, so repeated presses or SwapAll do not re-send
			// the view.
			if( isInSwap == m_swapMetaData.IsSwapped )
				return;

			m_swapMetaData.IsSwapped = isInSwap;
			UpdateDisplays();

			string layerId = m_swapMetaData.IsSwapped ? m_swapMetaData.SwappedLayerId : m_swapMetaData.OriginalLayerId;
			int bankRegular = m_swapMetaData.IsSwapped ? m_swapMetaData.SwappedBankRegular : m_swapMetaData.OriginalBankRegular;
			// With no layer id for the chosen side, only the flag and the LEDs change and the view
			// stays put.
			if( !string.IsNullOrEmpty( layerId ) )
			{
				LayerSelectionBlock.SetCuedLayerIndex( layerId, bankRegular );
			}
		}

		public bool InSwapMode
		{
			get => m_swapMetaData.IsSwapped;
			// Unlike SetSwapped, this setter only updates the flag and LEDs and never moves the
			// view.
			set
			{
				m_swapMetaData.IsSwapped = value;
				UpdateDisplays();
			}
		}

		//called from the button in AssignBank
		public void AssignSwapBankReleased()
		{
			UpdateDisplays();
		}

		// Is swappedLayerId pointing to the same layer and bank as Cuelayer ?
		public bool IsTheCurrentlySwappedBank( string layerId, int bankRegular )
		{
			// Both layer and bank must match; a cleared target (null, -1) matches only those exact
			// values.
			return m_swapMetaData.SwappedBankRegular == bankRegular && m_swapMetaData.SwappedLayerId == layerId;
		}

		// OriginalLayerId is the Layer you were on when you gave the first 'button press' when you want a swap
		public void StoreOriginalLayer( string layerId, int bankRegular )
		{
			m_swapMetaData.OriginalLayerId = layerId;
			m_swapMetaData.OriginalBankRegular = bankRegular;
			UpdateDisplays();
		}

		// SwappedLayerId will be the layer last given to the 'assign' command
		public void StoreSwappedLayer( string layerId, int bankRegular )
		{
			m_swapMetaData.SwappedLayerId = layerId;
			m_swapMetaData.SwappedBankRegular = bankRegular;
			UpdateDisplays();
		}

		//this is where the 'assign' command will assign the swap to
		public void AssignSwapBank( string cuedLayerId, int bankRegular )
		{

			StoreSwappedLayer( cuedLayerId, bankRegular );  // <- this is because you're re-assigning the swap target
			SetSwapButtonState( true );

			// This is because we 'switch to the assigned layer' when we 'confirm' the assign
			m_swapMetaData.IsSwapped = false;

			// update the page
			swapBank.SendToDisplays( colorBlinking );
		}
	}
}
