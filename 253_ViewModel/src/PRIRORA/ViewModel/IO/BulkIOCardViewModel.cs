/*
 * Base for card view models that show a classification, an optional user label and pairs of
 * redundant ports. The constructor creates the name and parameter-display controls. It subscribes
 * to the name's validity and value events and to the current model, and all three handlers rebuild
 * DisplayName. Derived constructors must call BuildRedundantPortPairs, because ConnectToServer
 * walks PortPairs after it addresses and loads each control. Dispose removes the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Pinpoint;
using PRIRORA.ViewModel.SystemCapabilities;
using PRIRORA.UIConfig;
using PRIRORA.UIConfig.Construct;
using Utils.ConvexPolicy;

namespace PRIRORA.ViewModel.IO
{
	public abstract class BulkIOCardViewModel : UIFramework.ViewModel
	{
		#region Construction

		protected BulkIOCardViewModel(short cardNumber, AssignerRegularity regularity)
		{
			_regularity = regularity;
			_cardNumber = cardNumber;

			// Name and SelectedValueDisplayString are assigned inside the initializer, so the
			// array and the two properties hold the same two controls.
			AssignerControlViewModels = new AssignerControlViewModel[]
				{
					Name = new LabelDisplayViewModel
						{
							ControlName = "CardName"
						},
					SelectedValueDisplayString = new ValueDisplayStringViewModel
						{
							ControlName = "ParamDisplay"
						}
				};
			AddChildren(AssignerControlViewModels.Cast<UIFramework.ViewModel>());

			Name.OutputValidityChanged += Name_OutputValidityChanged;
			Name.ValueChanged += Name_ValueChanged;

			ModelViewModel.Instance.CurrentChanged += Model_CurrentChanged;

			// BuildDisplayName and Classification are virtual, so the derived overrides run here
			// before the derived constructor body.
			RefreshDisplayName();
		}

		#endregion
		#region Fields
		#endregion
		#region Properties

		AssignerControlViewModel[] AssignerControlViewModels { get; set; }
		public abstract string Classification { get; }// BIO classification of the card
		public AssignerRegularity Regularity { get { return _regularity; } }
		public int CardNumber { get { return _cardNumber; } }
		public LabelDisplayViewModel Name { get; private set; }
		public string DisplayName
		{
			get { return _displayName; }
			protected set
			{
				// Skipping equal values keeps PropertyChanged from firing on every refresh that
				// gives the same text.
				if (_displayName == value)
					return;

				_displayName = value;
				OnPropertyChanged("DisplayName");
			}
		}
		public ValueDisplayStringViewModel SelectedValueDisplayString { get; private set; }
		public ReadOnlyCollection<PortPairViewModel> PortPairs { get; private set; }

		public IEnumerable<DeviceBulkIOPortViewModel> BulkIOPorts
		{
			get
			{
				// Yields nothing before port pairs are built or after Dispose. Otherwise it yields
				// two ports per pair in pair order, so four pairs give eight ports.
				if (PortPairs != null)
				{
					foreach (var port in PortPairs)
					{
						yield return port.FirstPort;
						yield return port.SecondPort;
					}
				}
			}
		}

		#endregion
		#region Functions

		protected void BuildRedundantPortPairs(int totalPortCount)
		{
			// Build port pairs
			var pairCount = totalPortCount / 2;
			// Integer division drops an odd port: seven ports give three pairs, numbered from 1.
			var portPairs = Enumerable.Range(1, pairCount)
				.Select(CreatePortPair)
				.ToArray();

			PortPairs = new ReadOnlyCollection<PortPairViewModel>(portPairs);
			AddChildren(PortPairs);
		}

		protected virtual DeviceBulkIOPortViewModel BuildPort(short numberOnCard)
		{
			var port = new DeviceBulkIOPortViewModel(this, numberOnCard)
				{
					PortNumber = numberOnCard
				};

			return port;
		}

		void Name_OutputValidityChanged(object sender, EventArgs e)
		{
			RefreshDisplayName();
		}

		void Name_ValueChanged(object sender, EventArgs e)
		{
			RefreshDisplayName();
		}

		void Model_CurrentChanged(object sender, EventArgs e)
		{
			RefreshDisplayName();
		}

		protected virtual string BuildDisplayName(string label)
		{
			// Example: classification MADI with label Stage gives "MADI Stage"; a null or empty
			// label gives just "MADI".
			var displayName = Classification;

			if (!string.IsNullOrEmpty(label))
				displayName += " " + label;

			return displayName;
		}

		protected string GetLabel()
		{
			var cardNameAssigner = Name;

			// A missing or invalid name yields null, so the display name falls back to the
			// classification alone.
			return (cardNameAssigner != null) && (cardNameAssigner.OutputValid == OutputValidity.OutputValid)
				? cardNameAssigner.Value
				: null;
		}

		protected void RefreshDisplayName()
		{
			DisplayName = BuildDisplayName(GetLabel());
		}

		public virtual void ConnectToServer()
		{
			// Each control gets the card's regularity and number before LoadIt, so it loads the
			// values for this card.
			foreach (var assignerControlViewModel in AssignerControlViewModels)
			{
				assignerControlViewModel.ControlRegularity = Regularity;
				assignerControlViewModel.ControlRegular = CardNumber;
				assignerControlViewModel.LoadIt();
			}

			foreach (var portPair in PortPairs)
				portPair.ConnectToServer();
		}

		#endregion
		#region Event Handlers
		#endregion

		#region ViewModel

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// Unhooking from the singleton matters, because its event would otherwise keep
					// a reference to this card.
					ModelViewModel.Instance.CurrentChanged -= Model_CurrentChanged;

					if (Name != null)
					{
						Name.OutputValidityChanged -= Name_OutputValidityChanged;
						Name.ValueChanged -= Name_ValueChanged;
					}

					Name = null;
					SelectedValueDisplayString = null;
					PortPairs = null;
				}
			}
			finally
			{
				// In finally, so base disposal still runs if unsubscribing throws.
				base.Dispose(disposing);
			}
		}

		#endregion

		#region Declarations

		readonly AssignerRegularity _regularity;
		readonly int _cardNumber;

		string _displayName = string.Empty;

		#endregion

		private PortPairViewModel CreatePortPair(int portPairNumber) // creates a new port pair
		{
			// Passing the virtual BuildPort lets each derived card choose the port type that the
			// pair builds.
			return new PortPairViewModel(this, portPairNumber, BuildPort);
		}
	}
}
