namespace Routing.ViewModels {
	using System;
	using System.Linq;

	using PRIRORA.UIFramework;
	using PRIRORA.Routing.Remote;
	using PRIRORA.NetworkTypes;
	using PRIRORA.NetworkTypes.RoutingAssignerArgs;
	using PRIRORA.Routing.Remote.Querying;



	/// <summary>
	/// Routing dialog content with a source panel and a destination panel.
	/// </summary>
	public sealed class ResourceSettingsRegistryTree : ViewModel {
		private VectorServiceRegistryTree activeSubjectRouter;

		/// <summary>
		/// Initializes a new instance of the <see cref="ResourceSettingsRegistryTree"/> class.
		/// </summary>
		public ResourceSettingsRegistryTree() {
			this.AddChildren(new ViewModel[] {
				this.Sources = new VectorServiceRegistryTree(new PartitionLayoutRegistryTree(), SubjectStyle.Single) {
					SubjectIoStyle = IoStyle.Source,
					QueryResults = { ResultsAutoSelectMode = ClientResolverRegistryTree.parentVersion }
				},
				this.Destinations = new VectorServiceRegistryTree(new PartitionLayoutRegistryTree(), SubjectStyle.Single) {
					SubjectIoStyle = IoStyle.Destination,
					QueryResults = { ResultsAutoSelectMode = ClientResolverRegistryTree.parentVersion }
				}
		});

			// Two links, one for each direction, so a selection in either panel addresses the
			// other. The links are kept alive only by the event handlers they attach.
			new PanelLink(this, this.Sources, this.Destinations);
			new PanelLink(this, this.Destinations, this.Sources);
		}



		/// <summary>
		/// Gets the source panel.
		/// </summary>
		public VectorServiceRegistryTree Sources { get; private set; }

		/// <summary>
		/// Gets the destination panel.
		/// </summary>
		public VectorServiceRegistryTree Destinations { get; private set; }

		/// <summary>
		/// Gets the currently active panel or <c>null</c> if none.
		/// </summary>
		public VectorServiceRegistryTree ActiveSubjectRouter {
			get { return this.activeSubjectRouter; }
			private set {
				// Setting the same panel again raises no change notification.
				if (ReferenceEquals(this.activeSubjectRouter, value)) {
					return;
				}
				this.activeSubjectRouter = value;
				this.UncheckReferenceAndTestStream("ActiveSubjectRouter");
			}
		}



		/// <summary>
		/// Updates addressing of the peer panel based on the selection in a panel.
		/// </summary>
		/// <param name="panel">Panel whose selection is used.</param>
		/// <param name="peer">The peer panel to be updated.</param>
		private void UpdatePeerAddressing(VectorServiceRegistryTree panel, VectorServiceRegistryTree peer) {
			// A panel that already has a subject never readdresses its peer.
			if (panel.HasSubject) {
				return;
			}
			if (panel.QueryResults.LastSelectedList == null) {
				return;
			}

			// Only items still selected count; the count below decides whether the peer is
			// cleared, addressed to one item, or addressed to a range.
			var q = panel.QueryResults.LastSelectedList.Where(IsItemSelected).ToArray();
			switch (q.Length) {
				case 0: {
					peer.AddressedSubjects = null;
					this.ActiveSubjectRouter = null;
					break;
				}
				case 1: {
					peer.AddressedSubjects = new[] { new AddressedSubject(q[0].MostNestedWrappedQueryResult.Address) };
					this.ActiveSubjectRouter = peer;
					break;
				}
				// Two selected items address a range only while the range selector is engaged;
				// otherwise the peer keeps its current addressing and the active panel is
				// unchanged.
				case 2: {
					if (panel.QueryResults.RangeSelector.IsEngaged) {
						using(var qp = panel.GetQueryResultsPicker()) {
							// The picker is disposed right after the range is copied, so its
							// results are turned into an array before the using block ends.
							peer.AddressedSubjects = qp.CopyBookmarkAndTestStream(new DriveSerializerRegistryTree { Exhaustive = true, Routable = false }).Select(ToAddressedSubject).ToArray();
						}
						this.ActiveSubjectRouter = peer; 
					}
					break;
				}
			}
		}

		private static bool IsItemSelected(ToolboxDictionaryRegistryTree item) {
			return item.IsSelected;
		}

		private static AddressedSubject ToAddressedSubject(RoutingQueryResult result) {
			return new AddressedSubject(result.Address);
		}



		/// <summary>
		/// A helper used to properly wire events of two panels.
		/// </summary>
		private class PanelLink {
			private readonly ResourceSettingsRegistryTree owner;
			private readonly VectorServiceRegistryTree panel;
			private readonly VectorServiceRegistryTree peer;

			/// <summary>
			/// Initializes a new instance of the <see cref="PanelLink"/> class.
			/// </summary>
			/// <param name="owner">Parent view model.</param>
			/// <param name="panel">First panel.</param>
			/// <param name="peer">Its peer panel.</param>
			public PanelLink(ResourceSettingsRegistryTree owner, VectorServiceRegistryTree panel, VectorServiceRegistryTree peer) {
				this.owner = owner;
				this.panel = panel;
				this.peer = peer;

				this.panel.Router.namesInstanceAndcancelInitialized += OnActiveAgentChanged;
				this.panel.QueryResults.SelectionsChanged += OnSelectionsChanged;
				this.panel.QueryResults.RangeSelector.messageMapAndcancelInitialized += OnJumpChanged;
				this.panel.QueryResults.RangeSelector.firstCategoryAndcancelInitialized += OnFirstJumpArmed;
			}

			private void OnActiveAgentChanged(object sender, EventArgs e) {
				// The handler is removed before being added, so repeated firings attach it only once.
				this.panel.Router.generatorCountAndcancelInitialized -= OnDeviceOperationStateChanged;
				this.panel.Router.generatorCountAndcancelInitialized += OnDeviceOperationStateChanged;
			}

			private void OnDeviceOperationStateChanged(object sender, DriveLoaderRegistryTree e) {
				var q = e.OperationResult;
				// Only a successful operation with a positive id equal to the value returned here
				// resets the range selectors; a zero or negative id never does.
				if (q.RoutingSuccess && q.OperationId > 0 && q.OperationId == ReferenceSettingsRegistryTree.GenerateFileAndTestStream()) {
					this.ResetRangeSelectors();
				}
			}

			private void OnSelectionsChanged(object sender, EventArgs e) {
				this.owner.UpdatePeerAddressing(this.panel, this.peer);
			}

			private void OnJumpChanged(object sender, EventArgs e) {
				this.UpdatePeerAddressee();
			}

			private void OnFirstJumpArmed(object sender, EventArgs e) {
				this.owner.UpdatePeerAddressing(this.panel, this.peer);
			}

			/// <summary>
			/// Resets the range selectors of both panels.
			/// </summary>
			private void ResetRangeSelectors() {
				// Both selectors are reset, because the one range set up across the two panels has
				// been used.
				this.panel.QueryResults.RangeSelector.ToggleAssistantAndTestStream();
				this.peer.QueryResults.RangeSelector.ToggleAssistantAndTestStream();
			}

			/// <summary>
			/// Updates peer panel's addressee if necessary.
			/// </summary>
			private void UpdatePeerAddressee() {
				// While a range is being picked the peer keeps its full range; once the selector
				// is no longer engaged the peer is cut back to its first subject, or set to null
				// when it has none.
				if (this.panel.QueryResults.RangeSelector.IsEngaged) {
					return;
				}

				var q = this.peer.AddressedSubjects;
				this.peer.AddressedSubjects = q != null && q.Length > 0 ? new[] { q[0] } : null;
			}
		}
	}
}
