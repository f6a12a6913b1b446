/*
 * Sends a routes query for one domain and turns the reply into a view model tree and a flat list
 * of strings. QueryRoutedDomains clears old results and then, if the domain has a most nested
 * wrapped domain and an EventAssignerControl is present, sends that domain's address string. The
 * reply arrives through HandleDisplay, which clears again and passes the result array to
 * ShowResults. Results stay null when the query is skipped, the reply is of another type or it
 * holds no array.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using RoutesQueryValueEventArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutesQueryValueEventArgs;
using RoutingDomain = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingDomain;

namespace PRIRORA.ViewModel.Routing
{
	public class RoutedDomainsQueryViewModel : AssignerControlViewModel
	{
		public RoutedDomainsQueryViewModel() : base()
		{ }
		internal void QueryRoutedDomains(RoutingDomainViewModel sourceDomain)
		{
			ClearResults();
			if (sourceDomain == null)
				return;
			RoutingDomain wrappedDomain = sourceDomain.MostNestedWrappedDomain;
			if (wrappedDomain == null)
				return;
			AutoEventAssignerControl eventAs = EventAssignerControl;
			if (eventAs != null)
				eventAs.Send(new RoutesQueryValueEventArgs(wrappedDomain.AddressString));
		}

		public ReadOnlyCollection<RoutingDomainViewModel> ResultsTree
		{
			get { return _resultsTree; }
			// ResultsTree can only be set inside this class, while any caller can set
			// ResultsStrings; each setter passes its property name to TestDisk.
			private set { _resultsTree = value; TestDisk("ResultsTree"); }
		} private ReadOnlyCollection<RoutingDomainViewModel> _resultsTree;
		public ReadOnlyCollection<string> ResultsStrings
		{
			get { return _resultsStrings; }
			set { _resultsStrings = value; TestDisk("ResultsStrings"); }
		} private ReadOnlyCollection<string> _resultsStrings;

		protected override void HandleDisplay(object sender, ValueEventArgs e)

		{
			ClearResults();
			RoutesQueryValueEventArgs results = e as RoutesQueryValueEventArgs;
			if (results == null) return;
			ShowResults(results.Results);
		}
		private void ShowResults(RoutingDomain[] domains)
		{
			if (domains != null)
			{
				ResultsTree = new ReadOnlyCollection<RoutingDomainViewModel>(
					RoutingDomainViewModelExtensions.BuildViewModels(domains).ToArray());
				ResultsStrings = new ReadOnlyCollection<string>(
					domains.SelectMany(TraverseTree).ToArray());
			}
		}
		/// <summary>
		/// Yields depth first, each parent before its descendants, one line per parent-child pair
		/// made of the parent's DisplayName and the child's AddressString. A root R with child A
		/// (address a) that has child B (address b) gives "R a" then "A b", and a domain with no
		/// children gives nothing.
		/// </summary>
		public static IEnumerable<string> TraverseTree(RoutingDomain root)
		{
			foreach (RoutingDomain domain in root.ChildDomains)
			{
				yield return root.DisplayName + " " + domain.AddressString;
				foreach (string child in TraverseTree(domain))
					yield return child;
			}
		}
		public void ClearResults()
		{ ResultsTree = null; ResultsStrings = null; }

		/// <summary>
		/// Forwards each domain to TraverseTree; ShowResults passes TraverseTree as a method group
		/// rather than this field.
		/// </summary>
		private static Func<RoutingDomain, IEnumerable<string>> traverseTreeSelector = SelectDeployment;
		private static IEnumerable<string> SelectDeployment(RoutingDomain item)
		{ return TraverseTree(item); }

	}
}
