/*
 * Base for tokens built from a set of subject domains. The constructor keeps only usable domains,
 * requires them all to carry one equal Signals value and to sit on one I/O side, stores the
 * opposite side, and keeps the redirected domains as subjects. Later calls use those subjects to
 * collect addresses at the far ends of their routes and to set the routing flags on RoutingDomain
 * entries. Route and network services come from Router.EditImage on every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using Utils.Extensions;
using Utils.Sequences;

namespace PRIRORA.RoutingEngine
{
	public abstract class QueueDictionaryAspectToken
	{
		public delegate QueueDictionaryAspectToken PluginSettingsAspectToken(IEnumerable<Domain> subjectDomains);

		/// <summary>
		/// Lazily filled delegate caches for the static method groups further down, so repeated
		/// LINQ calls can reuse one delegate instance.
		/// </summary>
		private static Func<Domain, Address> pathCache;
		private static Func<Route, Address> uriCache;
		private static Func<Route, Address> previousHandler;
		private static Func<ICarriesSignals, Signals> activePropStore;
		private static Func<Domain, IoStyle> session;
		private static Func<AuthenticatedAddress, Address> cancelList;
		private readonly Signals queryID;
		private readonly IoStyle activeFont;
		private Domain[] sessionCache;
		private Layers uriHandle;

		/// <summary>
		/// Every early return leaves SubjectDomains null, so ShowDatabase is false and
		/// ExtractTextFile is empty; when the Signals check fails, activeFont also stays at its
		/// enum default rather than being set.
		/// </summary>
		protected QueueDictionaryAspectToken(IEnumerable<Domain> queryID)
		{
			var l = this.GenerateSelection(queryID).ToArray();
			if (l.Length == 0)
			{
				return;
			}

			if (!SaveOptions(l, ref this.queryID))
			{
				return;
			}

			this.activeFont = UnregisterOutline(l);
			if (this.activeFont == IoStyle.Unconnected)
			{
				return;
			}

			this.SubjectDomains = l.Select(DeployBuilder).AttachFile().ToArray();
		}

		public abstract IEnumerable<RoutingDomain> ClearPlugin();

		public OutlineContextAspectToken QuoteStub
		{
			get
			{
				return Router.EditImage;
			}
		}

		protected Domain[] SubjectDomains
		{
			get
			{
				return this.sessionCache;
			}

			private set
			{
				this.sessionCache = value;
			}
		}

		public IEnumerable<Address> ExtractTextFile
		{
			get
			{
				return this.SubjectDomains == null ? Enumerable.Empty<Address>() : this.SubjectDomains.Select(pathCache ?? (pathCache = UpdateServer));
			}
		}

		public IoStyle SelectIcon
		{
			get
			{
				// Flips the stored side back: the constructor stored the side opposite the
				// subjects, so this gives the subjects' own side, e.g. subjects on LHS give
				// QuoteDeployment RHS and SelectIcon LHS.
				switch (this.QuoteDeployment)
				{
					case IoStyle.LHS:
						return IoStyle.RHS;
					case IoStyle.RHS:
						return IoStyle.LHS;
					case IoStyle.Unconnected:
						return IoStyle.Unconnected;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		public bool ShowDatabase
		{
			get
			{
				return this.SubjectDomains != null &&
					   this.SubjectDomains.Length > 0;
			}
		}

		public Signals ToggleDevice
		{
			get
			{
				return this.queryID;
			}
		}

		public IoStyle QuoteDeployment
		{
			get
			{
				return this.activeFont;
			}
		}

		public Layers LayerFilter
		{
			get
			{
				return this.uriHandle;
			}
			set
			{
				this.uriHandle = value;
			}
		}

		public IRedirectsDomains ExtractToolbar
		{
			get
			{
				return this.SaveDialog.Domains.Redirector;
			}
		}

		public NetManager SaveDialog
		{
			get
			{
				return this.QuoteStub.SortTemplate;
			}
		}

		private IEnumerable<Domain> GenerateSelection(IEnumerable<Domain> queryID)
		{
			return queryID == null ? Enumerable.Empty<Domain>() : queryID.Where(this.CheckForm);
		}

		/// <summary>
		/// Keeps non-null domains whose address is a component, or an IO address with at least one
		/// sub-domain; &amp;&amp; binds tighter than ||, so the sub-domain lookup runs only for
		/// non-component addresses.
		/// </summary>
		private bool CheckForm(Domain queryID)
		{
			if (queryID == null)
			{
				return false;
			}

			var l = queryID.Address;
			return l.IsComponent ||
				   l.IsIO &&
				   this.SaveDialog.Domains.GetSubDomains(l, IoStyle.Unconnected).Any();
		}

		/// <summary>
		/// Gathers the far-end addresses of routes at every subject address, with duplicates
		/// removed.
		/// </summary>
		protected IEnumerable<Address> ReduceAssembly()
		{
			return this.ExtractTextFile.SelectMany(this.TestDockingPane).Distinct();
		}

		/// <summary>
		/// An LHS address yields its routes' destinations and an RHS address their sources; any
		/// other side yields nothing without querying routes.
		/// </summary>
		private IEnumerable<Address> TestDockingPane(Address queryID)
		{
			Func<Route, Address> l;
			switch (queryID.IOStyle)
			{
				case IoStyle.LHS:
					l = uriCache ?? (uriCache = EnableControl);
					break;
				case IoStyle.RHS:
					l = previousHandler ?? (previousHandler = CleanStub);
					break;
				default:
					return Enumerable.Empty<Address>();
			}

			return this.QuoteStub.DisableBookmark
				.ProcessPackage(queryID).Select(l);
		}

		/// <summary>
		/// Fails when any domain lacks signals or the carried values differ, e.g. signals A, A, B
		/// give two distinct values and false; the ref target is written only on success.
		/// </summary>
		private static bool SaveOptions(ICollection<Domain> queryID, ref Signals activeFont)
		{
			var l = queryID.OfType<ICarriesSignals>().ToArray();
			if (l.Length != queryID.Count)
			{
				return false;
			}

			var m =
				l.Select(activePropStore ?? (activePropStore = ReplaceDeployment))
					.Distinct().ToArray();
			if (m.Length != 1)
			{
				return false;
			}

			activeFont = m.First();
			return true;
		}

		/// <summary>
		/// Mixed sides, e.g. one LHS and one RHS domain, give two distinct values and Unconnected,
		/// which stops the constructor; a single shared side is inverted.
		/// </summary>
		private static IoStyle UnregisterOutline(IEnumerable<Domain> queryID)
		{
			var l = queryID.Select(session ?? (session = UncheckEmulator)).Distinct().ToArray();
			if (l.Length != 1)
			{
				return IoStyle.Unconnected;
			}

			switch (l[0])
			{
				case IoStyle.LHS:
					return IoStyle.RHS;
				case IoStyle.RHS:
					return IoStyle.LHS;
				case IoStyle.Unconnected:
					return IoStyle.Unconnected;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// The nested list is stored as passed and may be null.
		/// </summary>
		protected static RoutingDomain NavigateSolution(Domain queryID, List<RoutingDomain> activeFont)
		{
			var l = new RoutingDomain();
			l.AddressString = queryID.Address.ToString();
			l.IoStyle = queryID.Address.IOStyle;
			l.DisplayName = queryID.Name;
			l.IsOnline = queryID.NetStatus == NetworkStatus.Online;
			l.IsCollapsible = AspectInfoAspectToken.BatchBuildTemplate(queryID);
			l.Arrangement = queryID.Arrangement;
			l.Nested = activeFont;
			return l;
		}

		/// <summary>
		/// An address with no known domain returns false and leaves the entry's flags untouched.
		/// </summary>
		protected bool ClearStore(RoutingDomain queryID)
		{
			var l = Address.Parse(queryID.AddressString);
			var m = this.SaveDialog.Domains.GetDomain(l);
			if (m == null)
			{
				return false;
			}

			this.ClearStore(queryID, m);
			return true;
		}

		/// <summary>
		/// Domains without signals or without a redirect get ResetRoutability. With o routes at the
		/// redirected address, AnyIsRouted is o &gt; 0, and SubjectIsRouted tells whether any route
		/// end lies under a subject, which also makes the domain unroutable. Otherwise a source is
		/// always routable, a summing domain is routable while SummingCount exceeds o (count 2 with
		/// one route gives true, with two gives false), and any other domain is not.
		/// </summary>
		protected void ClearStore(RoutingDomain queryID, Domain activeFont)
		{
			var l = activeFont as ICarriesSignals;
			if (l == null)
			{
				queryID.ResetRoutability();
				return;
			}

			var m = this.ExtractToolbar.GetRedirectedDomain(activeFont.Address);
			if (m == null)
			{
				queryID.ResetRoutability();
				return;
			}

			var n =
				this.QuoteStub.DisableBookmark.OrderTreeNode(m.Address);
			var o = n.Length;
			if (o > 0)
			{
				queryID.AnyIsRouted = true;
				var p =
					n.Select(cancelList ?? (cancelList = ListPane));
				bool q = p.Any(this.Exit);
				queryID.SubjectIsRouted = q;
				if (q)
				{
					queryID.SubjectIsRoutable = false;
					return;
				}
			}
			else
			{
				queryID.AnyIsRouted = false;
				queryID.SubjectIsRouted = false;
			}

			if (activeFont.Address.IsSource)
			{
				queryID.SubjectIsRoutable = true;
			}
			else
			{
				var r = activeFont as ISumsSignals;
				if (r == null)
				{
					queryID.SubjectIsRoutable = false;
				}
				else
				{
					queryID.SubjectIsRoutable = r.SummingCount > (uint)o;
				}
			}
		}

		private Domain DeployBuilder(Domain queryID)
		{
			return this.ExtractToolbar.GetRedirectedDomain(queryID.Address);
		}

		private static Address UpdateServer(Domain queryID)
		{
			return queryID.Address;
		}

		private static Address EnableControl(Route queryID)
		{
			return queryID.Destination.Address;
		}

		private static Address CleanStub(Route queryID)
		{
			return queryID.Source.Address;
		}

		private static Signals ReplaceDeployment(ICarriesSignals queryID)
		{
			return queryID.CarriedSignals;
		}

		private static IoStyle UncheckEmulator(Domain queryID)
		{
			return queryID.Address.IOStyle;
		}

		private static Address ListPane(AuthenticatedAddress queryID)
		{
			return queryID.Address;
		}

		/// <summary>
		/// True when some subject address equals or nests the given address.
		/// </summary>
		private bool Exit(Address queryID)
		{
			return this.ExtractTextFile.Any(address => address.EqualsOrNests(queryID));
		}
	}
}
