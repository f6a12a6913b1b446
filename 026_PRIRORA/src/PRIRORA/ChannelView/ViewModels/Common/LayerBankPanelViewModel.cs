/*
 * Represents one layer or bank button of the bank selector. It owns five assigner controls, built
 * under a scope its parent supplies, and a select command. Selecting a layer records its index as
 * the current tile's remembered layer, clears the other layer highlights and presses its button.
 * Selecting a bank presses its button and then the parent's send-to-screen button. LED changes on
 * a layer button make the parent refresh its bank highlight.
 */
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using System;
using System.Windows.Input;
using PRIRORA.GraphicsAssignerLib;

namespace PRIRORA.ChannelView.ViewModels.Common
{

	public class LayerBankPanelViewModel : ContainerViewModel, ILoadsInAssignerScope
	{
		public enum LayerOrBank
		{
			Layer,
			Bank
		}

		/// <summary>
		/// This value decides which branch Select takes and whether LED changes notify the parent.
		/// </summary>
		private readonly LayerOrBank m_layerOrBank;
		private readonly BankSelectorViewModel m_parentVm;

		#region private variables
		private bool _showAsSelected;
		/// <summary>
		/// This is the zero-based index from the parent's constructor, stored as the tile's
		/// remembered layer.
		/// </summary>
		private readonly int m_number;
		#endregion

		public LayerBankPanelViewModel(BankSelectorViewModel parentVm, LayerOrBank layerOrBank, int number)
		{
			this.m_parentVm = parentVm;
			this.m_layerOrBank = layerOrBank;
			this.m_number = number;

			AddChildren(SelectedButton = new LedSwitchAssignerControlViewModel(),
				Assigned = new LedAssignerControlViewModel(),
				Color = new GenericEnumValueNameAssignerControlViewModel(),
				Name = new LabelDisplayViewModel(),
				Empty = new BoolAssignerControlViewModel());
			SelectCommand = new AttachedCommandBehavior.SimpleCommand
			{
				ExecuteDelegate = OnSelectCommandExecuted
			};

			// Only layer panels react to this event, which the handler below checks.
			SelectedButton.BoolLedStateChanged += OnSelectedButtonLedStateChanged;
		}

		#region public variables
		public bool ShowAsSelected
		{
			get => _showAsSelected;
			set
			{
				if (value == _showAsSelected)
					return;
				_showAsSelected = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Main VM responsible for Layer Logic
		/// </summary>
		public LedSwitchAssignerControlViewModel SelectedButton { get; }
		public LedAssignerControlViewModel Assigned { get; }
		public GenericEnumValueNameAssignerControlViewModel Color { get; }
		public LabelDisplayViewModel Name { get; }
		public BoolAssignerControlViewModel Empty { get; }
		#endregion

		#region private functions
		private void OnSelectedButtonLedStateChanged(object sender, EventArgs e)
		{
			if(m_layerOrBank ==  LayerOrBank.Layer)
			{
				m_parentVm.UpdateLayerPopoutSelectedVisuals();
			}
		}
		#endregion

		#region public var
		public ICommand SelectCommand { get; }
		#endregion



		#region public functions
		public void Select()
		{
			// Because && binds tighter than ||, the already-lit check applies only to layers, so a
			// bank can be pressed again. Nothing happens for an empty slot or a panel without a
			// parent.
			if (m_parentVm == null || Empty.BoolValue || m_layerOrBank == LayerOrBank.Layer && SelectedButton.BoolLedState)
				return;

			if (m_layerOrBank == LayerOrBank.Layer)
			{
				//Remember the selected layer for the current tile
				m_parentVm.LayerSelectedStatesDict[m_parentVm.BankSelectorCurrentTile.IntValue] = m_number;
				// Other layers are cleared before this one is highlighted, so the highlight is
				// never left on two layers.
				m_parentVm.ClearLayersSelected();
				ShowAsSelected = true;
				SelectedButton.SendPress();

			}
			else if (m_layerOrBank == LayerOrBank.Bank)
			{
				SelectedButton.SendPress();
				// The bank press is sent before the send-to-screen press.
				m_parentVm.BankSelectorSendBankToScreen.SendPress();
			}
		}

		public void LoadInScope(AssignerScope assignerScope)
		{
			// Builds the five child controls under these names within the given scope, which is
			// disposed when this method returns.
			using (assignerScope)
				assignerScope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
				{
					[SelectedButton] = "SelectedButton",
					[Assigned] = "Assigned",
					[Color] = "Color",
					[Name] = "Name",
					[Empty] = "Empty",
				});
		}
		#endregion

		#region events
		private void OnSelectCommandExecuted(object o)
		{
			Select();

		}
		#endregion
	}
}
