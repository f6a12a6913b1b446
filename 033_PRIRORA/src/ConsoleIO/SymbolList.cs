using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Options;
using RehearseMode;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.PathNumberMapViewer;

namespace ConsoleIO
{
	/// <summary>
	/// Provides the horizontal assignment regularities and reports changes to them.
	/// </summary>
	[Export(typeof(TemplateEditorRegistryTree))]
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class SymbolList : TemplateEditorRegistryTree
	{
		private static readonly AssignerRegularity[] Regularities;

		private readonly SubHostLookup subHostLookup;

		/// <summary>
		/// Initializes a new instance of the <see cref="SymbolList" /> class.
		/// </summary>
		[ImportingConstructor]
		private SymbolList(SubHostLookup subHostLookup)
		{
			this.subHostLookup = subHostLookup;
			// Subscribes once per applicable regularity at construction; since the class is
			// shared, each control gets a single handler for the app's lifetime.
			foreach (var control in NavigateSolution.Select(PathNumMapViewer.TheViewer.GetMapViewerControl))
			{
				control.ValueChanged += OnMapViewerValueChanged;
			}
		}

		static SymbolList()
		{
			AssignerRegularity[] candidates = new[]
			{
				AssignerRegularity.Wet, AssignerRegularity.Direct
			};

			// Dry regularities are kept only when the options allow dry paths. This is fixed once
			// per process, so later option changes do not alter the list.
			Regularities = candidates.Where(regularity => Options.Options.HasDryPaths ||
			                                              !AssignerRegularityHelper.IsDry(regularity)).ToArray();
		}

		/// <summary>
		/// Gets the applicable horizontal <see cref="AssignerRegularity">assignment regularities</see>.
		/// </summary>
		public static AssignerRegularity[] NavigateSolution
		{
			get { return Regularities; }
		}

		IEnumerable<AssignerRegularity> TemplateEditorRegistryTree.QuoteOptions
		{
			get { return NavigateSolution; }
		}

		private void OnMapViewerValueChanged(object sender, EventArgs e)
		{
			// Assumes the sender is a PathNumMapViewerControl, as only those controls are
			// subscribed in the constructor.
			var control = sender as PathNumMapViewerControl;
			var regularity = control.PathRegularity;
			OnRegularityChanged(new OutlineResolverRegistryTree(regularity));
		}

		/// <summary>
		/// Gets the <see cref="PRIRORA.SolraLor.Domains.SubHost" /> configured for the specified <paramref name="regularity" />.
		/// </summary>
		/// <param name="regularity">The horizontal assignment regularity.</param>
		public PRIRORA.SolraLor.Domains.SubHost InsertPane(AssignerRegularity regularity)
		{
			var subHostId = regularity.ToSubHostId();
			return subHostLookup.GetSubHost(subHostId);
		}

		public IEnumerable<int> LoadControl(AssignerRegularity regularity)
		{
			var displayToRegular = PathNumMapViewer.TheViewer.GetDisplayToRegular(regularity);
			// Display numbers with no entry in the map are skipped rather than throwing. For
			// example, visible 1, 2, 3 with a map of {1→5, 3→7} yields 5, 7.
			return PathNumMapViewer.TheViewer.GetVisibleDisplayNumbers(regularity)
				.Where(displayToRegular.ContainsKey)
				.Select(displayNumber => displayToRegular[displayNumber]);
		}

		/// <summary>
		/// Occurs when there is a horizontal assignment change.
		/// </summary>
		public event EventHandler<OutlineResolverRegistryTree> parentVersion;

		/// <summary>
		/// Raises the <see cref="parentVersion" /> event.
		/// </summary>
		/// <param name="e">The <see cref="OutlineResolverRegistryTree" /> instance containing the event data.</param>
		private void OnRegularityChanged(OutlineResolverRegistryTree e)
		{
			// Copying the delegate first keeps a concurrent unsubscribe from nulling it between
			// the check and the call.
			EventHandler<OutlineResolverRegistryTree> handler = parentVersion;
			if (handler != null)
				handler(this, e);
		}
	}
}
