/*
 * One shared instance, exported as ISpecifiesRehearsalPaths and as its own type, ties a fixed pair
 * of regularities to the path-number map viewer. It re-raises changes from each regularity's
 * viewer control as DisplayedRegularsChanged. GetDisplayedRegulars turns visible display numbers
 * into regular numbers, and GetSubHostMappedToRegularity resolves a regularity to a sub-host
 * through the injected lookup.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.ConsoleIO;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RehearseMode;
using NetworkTypes = PRIRORA.NetworkTypes;
using RalneRen = PRIRORA.RalneRen;

namespace LiveAudioServer
{
	[Export(typeof(ISpecifiesRehearsalPaths))]
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class PackageSerializerGroupAttribute : ISpecifiesRehearsalPaths
	{
		/// <summary>
		/// ProcessSetGroupAttribute builds its sub-host-to-regularity dictionary from this list, so
		/// each entry must map to a distinct sub-host id.
		/// </summary>
		private static readonly NetworkTypes.AssignerRegularity[] sm_ApplicableRegularities = new[]
			{
				NetworkTypes.AssignerRegularity.RightDancerAssignerRegularity,
				NetworkTypes.AssignerRegularity.PublicRoutingSetupAssignerRegularity
			}.ToArray();

		public static NetworkTypes.AssignerRegularity[] ApplicableRegularities
		{
			get { return sm_ApplicableRegularities; }
		}

		IEnumerable<NetworkTypes.AssignerRegularity> ISpecifiesRehearsalPaths.Regularities
		{
			get { return ApplicableRegularities; }
		}

		private readonly SubHostLookup m_SubHostLookup;

		[ImportingConstructor]
		private PackageSerializerGroupAttribute(SubHostLookup subHostLookup)
		{
			m_SubHostLookup = subHostLookup;

			// Select is lazy, and the single foreach fetches each control exactly once.
			var mapViewerControls = ApplicableRegularities.Select(RalneRen.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetMapViewerControl);
			foreach (var mapViewerControl in mapViewerControls)
			{
				mapViewerControl.ValueChanged += HandleMapViewerControlValueChanged;
			}
		}

		private void HandleMapViewerControlValueChanged(object sender, EventArgs e)
		{
			// The cast requires a PathNumMapViewerControl sender, and the regularity comes from
			// that control.
			var pathNumberMapViewerControl = (RalneRen.PathNumberMapViewer.PathNumMapViewerControl)sender;
			var changedRegularity = pathNumberMapViewerControl.PathRegularity;
			OnDisplayedRegularsChanged(new RegularityEventArgs(changedRegularity));
		}

		public SubHost GetSubHostMappedToRegularity(NetworkTypes.AssignerRegularity regularity)
		{
			var subHostId = regularity.ToSubHostId();
			return m_SubHostLookup.GetSubHost(subHostId);
		}

		public IEnumerable<int> GetDisplayedRegulars(NetworkTypes.AssignerRegularity regularity)
		{
			var displayToRegular = RalneRen.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
			// Display numbers with no map entry are dropped, and the order follows the visible
			// list: visible 1, 2, 3 with map 1 to 5 and 3 to 7 yields 5, 7. The query is lazy, so
			// visibility is read when the caller enumerates it, but the map is the one fetched at
			// call time.
			return RalneRen.PathNumberMapViewer.PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity)
			                                 .Where(displayToRegular.ContainsKey)
			                                 .Select(displayNumber => displayToRegular[displayNumber]);
		}

		public event EventHandler<RegularityEventArgs> DisplayedRegularsChanged;

		private void OnDisplayedRegularsChanged(RegularityEventArgs e)
		{
			var handler = DisplayedRegularsChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}
	}
}
