/*
 * View model for one bank of twelve strips on the overview screen. It tracks which bank it shows,
 * titles itself from a reference layer, and toggles between visible, hidden and collapsed. The
 * constructor builds the bank switch control, the strips and the select command. Load then builds
 * scoped children and controls. MakeInitialAssignments registers the twelve select functions and
 * group pairings, and it must run before any layer or bank change, because those calls use the
 * group assigner it creates. Pressing select arms every strip; the first strip whose LED turns on
 * disarms them all and sends a group request for the reference layer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using AttachedCommandBehavior;

using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;

namespace OverviewScreen
{
	/// <summary>
	/// This class represents a single bank and its nested gui elements for the overview screen
	/// </summary>
	public class PartitionSetActivityQueue : ContainerViewModel, IMakesInitialAssignments
	{
		/// <summary>
		/// Static, so every bank instance writes to this one trace source.
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource( "OverviewChannelGroupViewModel", SourceLevels.Information );

		private string title; 
		private int number;
		private ReadOnlyObservableCollection<XmlFileSiteActivityQueue> strips;
		
		private IAssignerLayer referenceLayer;
		//a specific layer which is persistent
		private string referenceLayerName;
		//current layer that the top bit of the UI is displaying

		private readonly LayerPositionAssignerControlViewModel assignGuiBankToScreen;
		/// <summary>
		/// Bank currently displayed; starts equal to Number but moves with
		/// ChangeToolbarAndFindStore, while Number stays fixed.
		/// </summary>
		private int bankNumber;
		private OverviewBankGroupAssigner bankGroupAssigner;
		/// <summary>
		/// True while this bank is subscribed to every strip's select LED.
		/// </summary>
		private bool waitingForStripSelect;
		/// <summary>
		/// When false, UpdateTitle leaves a custom title in place instead of reading the layer.
		/// </summary>
		private bool titleFromLayer;

		/// <summary>
		/// Create a new bank view model.
		/// </summary>
		/// <param name="bankNumber">The bank number for this view model.</param>
		public PartitionSetActivityQueue(int bankNumber)
		{
			this.titleFromLayer = true;

			// Must precede CreateStrips, which reads bankNumber set here.
			this.Number = bankNumber;

			this.AddChildren( new[]{
				this.assignGuiBankToScreen = new LayerPositionAssignerControlViewModel()
			}
			);

			this.CreateStrips();

			this.selectCommand = new SimpleCommand() {
										ExecuteDelegate = this.OnSelectCommand
			};
			this.waitingForStripSelect = false;
		}

		/// <summary>
		/// Title to be displayed at the top of the bank - to tell the user what layer is selected
		/// </summary>
		public string Title
		{
			get
			{
				return this.title;
			}
			private set
			{
				// A null current title always takes the value and raises the change, even when the
				// value is also null.
				if (this.title == null || !this.title.Equals(value))
				{
					this.title = value;
					base.OnPropertyChanged("Title");
				}
			}
		}

		/// <summary>
		/// Number of this bank: goes lefrt to right, starting with 1
		/// </summary>
		public int Number
		{
			get { return this.number;}
			private set
			{
				this.number = value;
				this.bankNumber = value;
			}
		}

		//list of 12 strips
		public ReadOnlyObservableCollection<XmlFileSiteActivityQueue> Strips
		{
			get {
				return strips;
			}
			private set{
					strips = value;
			}

		}

		/// <summary>
		/// Gui bank switches.
		/// </summary>
		public LayerPositionAssignerControlViewModel AssignGuiBankToScreen
		{
			get { return assignGuiBankToScreen; }
		}

		//what visbility state this bank should be
		private Visibility bankVisibility;
		public Visibility BankVisibility
		{
			get
			{
				return this.bankVisibility;
			}
			set
			{
				if (bankVisibility != value)
				{
					bankVisibility = value;
					this.OnPropertyChanged("BankVisibility");
				}
			}
		}

		private bool isBankFittedOnScreen;
		public bool IsBankFittedOnScreen
		{
			get { return this.isBankFittedOnScreen; }
			set {
					this.isBankFittedOnScreen = value;
					// Every set recomputes visibility, even when the value is unchanged.
					this.UpdateBankVisibility();
				}
		}

		private bool shouldBankBeHiddenWhenNotVisible;
		//if the bank is not on the screen/not visible should it be hidden or collapsed
		//basically is bank a secondary - hidden - or is it not being used - collapsed
		public bool ShouldBankBeHiddenWhenNotVisible
		{
			get { return this.shouldBankBeHiddenWhenNotVisible; }
			// Does not recompute visibility; the new choice only shows at the next title, layer or
			// fit update.
			set { this.shouldBankBeHiddenWhenNotVisible = value; }
		}

		private readonly ICommand selectCommand;
		public ICommand SelectCommand {
			get {
					return this.selectCommand;
					}
		}

		public void HideTeltanexAndFindStore() {
			// Guards against subscribing twice, which would run the handler twice per press.
			if (this.waitingForStripSelect) {
				return;
			}
			var currentStrips = this.Strips;
			if (currentStrips != null) {
				currentStrips.ForEach(
					this.SubscribeToStripSelect
				);
			}
			this.waitingForStripSelect = true;
		}

		private void OverviewBarSelect_BoolLedStateChanged(Object sender, EventArgs e) {
			LedSwitchAssignerControlViewModel selectSwitch = sender as LedSwitchAssignerControlViewModel;
			if (selectSwitch != null && selectSwitch.BoolLedState) {

				// Unsubscribes from every strip before searching, so one press disarms the whole
				// bank. The next selection needs HideTeltanexAndFindStore again.
				this.Strips.ForEach(
					this.UnsubscribeFromStripSelect
					);

				this.waitingForStripSelect = false;

				// SingleOrDefault throws if more than one strip is lit at once.
				var selectedStrip = this.Strips.SingleOrDefault(
					pane => pane.OverviewBarSelect.BoolLedState
				);
				if (selectedStrip == null) {
					traceSource.TraceEvent(
						TraceEventType.Error, 0, "OverviewBarSelect_BoolLedStateChanged: unable to locate the selected strip"
					);
					return;
				}

				// Example: bankNumber 2 and strip 5 give stripIndex 12 + 4 = 16 and a default
				// groupId of 12. A regular found at 16 replaces the default with the layer's index
				// of that regular minus 4, so the request starts four places before the selected
				// strip.
				Int32 stripIndex = (this.bankNumber - 1) * 12 + (selectedStrip.ChannelBarNumber - 1);
				var groupId = (this.bankNumber - 1) * 12;
				Int32 regular;
				AssignerRegularity regularity;
				if (this.referenceLayer.GetRegular( stripIndex, out regular, out regularity ) ) {
					groupId = this.referenceLayer.IndexOfRegular( 0, regular, regularity ) - (selectedStrip.ChannelBarNumber - 1);
				} else {
					traceSource.TraceEvent(
						TraceEventType.Warning, 0, "OverviewBarSelect_BoolLedStateChanged: unable to locate reference layer index. Using bank number"
					);
				}

				this.AssignGuiBankToScreen.RequestSend(this.referenceLayerName, groupId);
			}
		}

		private void CreateStrips() {
			// Strips are numbered 1 to 12 and also added as children, so Load reaches them.
			this.AddChildren( this.Strips = Enumerable.Range( 1, 12 ).Select( this.CreateStrip ).BuildReadOnlyObservableCollection() );
		}

		public override void Load() {
			base.Load();

			// The prefix is zero-padded to two digits: bank 3 gives "OverviewBank03.". Children
			// load under Set regularity keyed by the displayed bank.
			using (var bankScope = new AssignerScope {
				NamePrefix = "OverviewBank" + this.bankNumber.ToString( "D2" ) + ".",
				Regularity = AssignerRegularity.Set,
				Regular = this.bankNumber
				}) {
				base.LoadAllScopedChildren( bankScope );
			}

			// Same prefix, but the switch control is built under Global regularity with Regular 0
			// and Index 1.
			using (var controlScope = new AssignerScope {
				NamePrefix = "OverviewBank" + this.bankNumber.ToString( "D2" ) + ".",
				Regularity = AssignerRegularity.Global,
				Regular = 0,
				Index = 1
				}) {
				controlScope.BuildAssignerControls(
					new Dictionary<IBuildsAssignerControl, String> {
						{ this.AssignGuiBankToScreen, "AssignGuiBankToScreen" }
					} );
			}
		}

		public void MakeInitialAssignments() {
			this.bankGroupAssigner = new OverviewBankGroupAssigner( "OverviewBank" + this.bankNumber.ToString( "D2" ), "OverviewFunctions", this.bankNumber, false );

			List<NetworkFunctionId> selectFunctions = new List<NetworkFunctionId>();

			// One select function per strip, Individual regulars 1 to 12, matching strip numbers.
			for (Int32 j = 0; j < 12; j++) {
				selectFunctions.Add( new NetworkFunctionId( 
					"OverviewBank" + this.bankNumber.ToString( "D2" ) + ".SelectSwitch",
					AssignerRegularity.Individual,
					1 + j,
					0,
					AssignerFunctionLocation.Local
					)
				);
			}

			OverviewBankSelectSwitchManager.Instance.SetBaseFuncs(nameDescription: "StripControls", selectNumber: 0, externableForcedToggle: true, mode: SelectSwitchManager.SelectSwitchMode.Linear, location: AssignerFunctionLocation.Network);

			(OverviewBankSelectSwitchManager.Instance as BankSelectSwitchManager).AddBank(this.bankNumber, selectFunctions, this.bankGroupAssigner);

			// Pairs control group k with function group k for k from 1 to 12, inside this bank's
			// prefix.
			for (Int32 k = 0; k < 12; k++) {
				Singleton<GroupManager>.Instance.Assign(
					new ControlGroupId("OverviewBank" + this.bankNumber.ToString( "D2" ) + ".GlobalStripControls", AssignerRegularity.Individual, 1 + k, 0),
					new FunctionGroupId("OverviewBank" + this.bankNumber.ToString( "D2" ) + ".GlobalStripFunctions", AssignerRegularity.Individual, 1 + k, 0)
				);
			}
		}

		public void ChangeXmlFileAndFindStore(String layerName) {
			// Drops the old layer's handler first so a replaced layer no longer refreshes this
			// bank.
			if (this.referenceLayer != null) {
				this.referenceLayer.OnLayerChanged -= this.OnLayerChanged;
			}
			this.referenceLayer = Singleton<LayerManager>.Instance.GetLayer(layerName);
			if (this.referenceLayer != null) {
				// Runs only for a layer found by name; an unknown name leaves referenceLayer null
				// and referenceLayerName at its old value.
				this.bankGroupAssigner.SwapLayer(layerName, this.bankNumber);

				this.referenceLayer.OnLayerChanged += this.OnLayerChanged;
				this.referenceLayerName = layerName;
			}
			// Called even with no layer, so the title falls to "" and the bank is hidden or
			// collapsed.
			this.OnLayerChanged( 0, 0 );
		}

		public void OrderFormAndFindStore(String layerName) {
			this.ChangeXmlFileAndFindStore( layerName );
			// An empty or null layer name sends the bank back to 1; otherwise it returns to its
			// own Number.
			this.ChangeToolbarAndFindStore(String.IsNullOrEmpty(layerName) ? 1 : this.Number);
			this.ReplaceNetworkAndFindStore();
		}

		internal void ReplaceNetworkAndFindStore() {
			// Clears any custom title so the layer name shows again.
			this.titleFromLayer = true;
			this.UpdateTitle();
			this.UpdateBankVisibility();
		}

		public void ChangeToolbarAndFindStore( Int32 newBankNumber )
		{
			// Values below 1 are rejected; no upper bound is checked here.
			if (newBankNumber < 1)
			{
				traceSource.TraceEvent(
					TraceEventType.Error, 0, String.Format( "SetDisplayBankNumber: Asked to set bank number to invalid value {0}", newBankNumber ) );
				return;
			}

			// The same number skips the swap and the refresh.
			if(newBankNumber != this.bankNumber)
			{
				this.bankNumber = newBankNumber;

				this.bankGroupAssigner.SwapLayer(null, this.bankNumber);

				// Refresh is needed because the layer-based title depends on bankNumber.
				this.OnLayerChanged( 0, 0 );
			}
		}

		internal void HideBitmapAndFindStore(String customTitle) {
			// Pins the custom title until ReplaceNetworkAndFindStore clears the flag.
			this.titleFromLayer = false;
			this.Title = customTitle;
			this.UpdateBankVisibility();
		}

		private void OnLayerChanged( Int32 first, Int32 second ) {
			this.UpdateTitle();
			this.UpdateBankVisibility();
		}

		private void UpdateTitle() {
			if (this.titleFromLayer) {
				this.Title = this.referenceLayer != null ? this.referenceLayer.LongBankName(this.bankNumber) : "";
			}
		}

		private void UpdateBankVisibility() {
			// Visible only with a non-empty title and the bank fitted; otherwise Hidden or
			// Collapsed by the flag. Example: a title with isBankFittedOnScreen false and the flag
			// true gives Hidden.
			this.BankVisibility =
				(this.Title?.Length > 0 && this.isBankFittedOnScreen) ? Visibility.Visible: 
				(this.shouldBankBeHiddenWhenNotVisible ? Visibility.Hidden : Visibility.Collapsed);
		}

		//move this bank and the bank it refers to a set position
		public void AttachDirectoryAndFindStore(Int32 offset) {
			//need to offset the bank
			if (this.Number + offset != this.bankNumber) {
				// Example: Number 3 with offset 2 displays bank 5; offset 0 returns to bank 3.
				this.ChangeToolbarAndFindStore(this.Number + offset);
			}
		}

		private void OnSelectCommand(Object parameter) {
			this.HideTeltanexAndFindStore();
		}

		private void SubscribeToStripSelect(XmlFileSiteActivityQueue strip) {
			strip.OverviewBarSelect.BoolLedStateChanged += this.OverviewBarSelect_BoolLedStateChanged;
		}
		private void UnsubscribeFromStripSelect(XmlFileSiteActivityQueue strip) {
			strip.OverviewBarSelect.BoolLedStateChanged -= this.OverviewBarSelect_BoolLedStateChanged;
		}

		private XmlFileSiteActivityQueue CreateStrip( Int32 stripNumber ) {
			// Strips take the bank number at construction and are not rebuilt when bankNumber
			// changes.
			return new XmlFileSiteActivityQueue(stripNumber, this.bankNumber);
		}
	}
}
