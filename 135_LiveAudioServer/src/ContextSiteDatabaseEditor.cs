/*
 * Supplies the rehearsal paths, fixed to the Urgent and Local regularities, and relays edits made
 * in the path-number map viewer. The constructor subscribes to the viewer control of each listed
 * regularity. When one of them changes, DisplayedRegularsChanged is raised with that control's
 * regularity. GetDisplayedRegulars translates the viewer's visible display numbers into regular
 * numbers, and GetSubHostMappedToRegularity resolves a regularity to its sub-host through the
 * imported lookup. DomainDesignerDatabaseEditor builds its reverse map from the same array.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.ConsoleIO;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.RalneRen.PathNumberMapViewer;

namespace LiveAudioServer
{
	[Export]
	[Export(typeof(ISpecifiesRehearsalPaths))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class ContextSiteDatabaseEditor : ISpecifiesRehearsalPaths
	{
		/// <summary>
		/// These entries define every regularity that this class and DomainDesignerDatabaseEditor
		/// know about. Adding one here also subscribes to that regularity's viewer control.
		/// </summary>
		private static readonly AssignerRegularity[]
			_regularities = new[]
				{
					AssignerRegularity.Urgent,
					AssignerRegularity.Local,
				}.ToArray ();

		public static AssignerRegularity[] BatchBuildMemory
		{ get { return _regularities; } }

		private readonly SubHostLookup
			_subHostLookup;

		#region ISpecifiesRehearsalPaths Members

		IEnumerable<AssignerRegularity> ISpecifiesRehearsalPaths.Regularities
		{ get { return BatchBuildMemory; } }

		[ImportingConstructor]
		private ContextSiteDatabaseEditor (
			SubHostLookup subHostLookup)
		{
			_subHostLookup = subHostLookup;

			// Subscriptions cover only the regularities in the static array, so other viewer
			// controls never raise DisplayedRegularsChanged.
			foreach (var viewerControl in BatchBuildMemory.Select (PathNumMapViewer.TheViewer.GetMapViewerControl))
				viewerControl.ValueChanged += MapViewerControlOnValueChanged;
		}

		public PRIRORA.SolraLor.Domains.SubHost GetSubHostMappedToRegularity (
			AssignerRegularity regularity)
		{
			var subHostId = regularity.ToSubHostId ();
			return _subHostLookup.GetSubHost (subHostId);
		}

		public IEnumerable<int> GetDisplayedRegulars (AssignerRegularity regularity)
		{
			var viewer = PathNumMapViewer.TheViewer;

			var displayToRegular = viewer.GetDisplayToRegular (regularity);
			var visibleDisplayNumbers = viewer.GetVisibleDisplayNumbers (regularity);
			// Visible display numbers with no entry in the map are dropped. For example, visible
			// displays 1, 2 and 5 with the map 1→10, 2→11 yield 10 and 11. The query is deferred,
			// so it reads the viewer state at the time it is enumerated.
			var displayedRegulars = visibleDisplayNumbers.Where (displayToRegular.ContainsKey)
			                                             .Select (display => displayToRegular [display]);
			return displayedRegulars;
		}

		private void MapViewerControlOnValueChanged (object sender, EventArgs e)
		{
			// The sender is expected to be the viewer control, because its PathRegularity selects
			// the regularity that is reported.
			var viewerControl = sender as PathNumMapViewerControl;
			var regularity = viewerControl.PathRegularity;
			OnDisplayedRegularsChanged (new RegularityEventArgs (regularity));
		}

		private volatile EventHandler<RegularityEventArgs>
			_displayedRegularsChanged;

		public event EventHandler<RegularityEventArgs> DisplayedRegularsChanged
		{
			add
			{
				EventHandler<RegularityEventArgs>
					savedHandler,
					currentHandler = _displayedRegularsChanged;

				do
				{
					savedHandler = currentHandler;
					var newHandler = (EventHandler<RegularityEventArgs>)
						Delegate.Combine (savedHandler, value);
					currentHandler =  System.Threading.Interlocked.CompareExchange (ref _displayedRegularsChanged, newHandler, savedHandler);
				} while (savedHandler != currentHandler);
			}
			remove
			{
				EventHandler<RegularityEventArgs>
					savedHandler,
					currentHandler = _displayedRegularsChanged;

				do
				{
					savedHandler = currentHandler;
					var newHandler = (EventHandler<RegularityEventArgs>)
						Delegate.Remove (savedHandler, value);
					currentHandler =  System.Threading.Interlocked.CompareExchange (ref _displayedRegularsChanged, newHandler, savedHandler);
				} while (savedHandler != currentHandler);
			}
		}

		private void OnDisplayedRegularsChanged (RegularityEventArgs e)
		{
			EventHandler<RegularityEventArgs> handler = _displayedRegularsChanged;
			if (handler != null) handler (this, e);
		}
		#endregion
	}
}
