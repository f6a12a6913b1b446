/*
 * Builds the bulk I/O card and port-pair lists for the current device model and numbers the ports
 * on those cards. Derived classes choose the cards through GetAvailableCards. The base class
 * rebuilds the lists and renumbers the ports each time the current model changes. Until FinishInit
 * or a model change runs, AvailableCards and AvailablePortPairs are null.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.SystemCapabilities;

namespace PRIRORA.ViewModel.IO
{
	public abstract class BulkIOConfigurationViewModel : ContainerViewModel
	{
		public abstract string Classification{get;}

		private BindingList<MadiPortRangeViewModel> _availableCards;
		public BindingList<MadiPortRangeViewModel> AvailableCards{get{return _availableCards;}private set{_availableCards=value;OnPropertyChanged("AvailableCards");}}

		private BindingList<PortPairViewModel> _availablePortPairs;
		public BindingList<PortPairViewModel> AvailablePortPairs{get{return _availablePortPairs;}private set{_availablePortPairs=value;OnPropertyChanged("AvailablePortPairs");}}

		protected BulkIOConfigurationViewModel()
		{
			ModelViewModel.Instance.CurrentChanged+=OnCurrentModelChanged;
		}
		protected abstract IEnumerable<MadiPortRangeViewModel> GetAvailableCards(Model model);
		private void OnCurrentModelChanged(object sender,System.EventArgs e)
		{
			UpdateAvailableCards();
			NumberPorts();
		}
		/// <summary>
		/// Derived classes call this once they can answer GetAvailableCards, because the base
		/// constructor only subscribes to model changes and fills nothing.
		/// </summary>
		protected void FinishInit()
		{
			UpdateAvailableCards();
			NumberPorts();
		}
		private void UpdateAvailableCards()
		{
			var model=ModelViewModel.Instance.Current;
			var madiPortRangeViewModels=GetAvailableCards(model).ToArray();
			AvailableCards=new BindingList<MadiPortRangeViewModel>(madiPortRangeViewModels);
			// Port pairs are flattened in card order, so the pair list follows the card list.
			AvailablePortPairs=new BindingList<PortPairViewModel>(madiPortRangeViewModels.SelectMany((card)=>card.PortPairs).ToArray());
		}
		private void NumberPorts()
		{
			var model=ModelViewModel.Instance.Current;
			// Models not listed here keep their existing PortNumber values. UpdateAvailableCards
			// must run first, because numbering reads AvailableCards.
			switch (model)
			{
			case Model.EkaN4Elite:
			case Model.EkaN4:
				NumberPortsAcrossCards();
				break;
			case Model.BulkIoIp:
			case Model.BulkIoMm:
				NumberPortsPerCard();
				break;
			case Model.CTd:
				NumberPortsAcrossCards();
				break;
			}
		}
		/// <summary>
		/// One index runs across all cards in sequence, so two cards of four ports each get numbers
		/// 1 to 8.
		/// </summary>
		private void NumberPortsAcrossCards()
		{
			var q=AvailableCards
			.SelectMany((card)=>card.BulkIOPorts)
			.Select((port,index)=>new{port=port,index=index});
			foreach(var v in q)
			{
				v.port.PortNumber=(short)(v.index+1);
			}
		}
		/// <summary>
		/// The index restarts inside each card, so two cards of four ports each get numbers 1 to 4
		/// twice.
		/// </summary>
		private void NumberPortsPerCard()
		{
			var q=AvailableCards.SelectMany((card)=>card.BulkIOPorts.Select((port,index)=>new{port=port,index=index}));
			foreach(var v in q)
			{
				v.port.PortNumber=(short)(v.index+1);
			}
		}
	}
}
