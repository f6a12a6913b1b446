using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.CoreComponentsImporter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Routing.Remote;
using PRIRORA.ConsoleIO;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.AudioServer.EffectsRackLib;
using RoutingPoint = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint;

namespace AudioServer
{
	/// <summary>
	/// Class to expose a domain for EffectsRackSlot connections. 
	/// </summary>
	internal static class ServerLoader
	{

		/// <summary>
		/// Exports IRegistersSubjectToDomainConverters. This class 
		/// registers ServerLoader to export a domain for special EffectsRackSlot regulars. 
		/// </summary>
		[Export(typeof(IRegistersSubjectToDomainConverters))]
		internal sealed class AspectScope : IRegistersSubjectToDomainConverters
		{
			public void RegisterSourceConverters(ConverterRegistry<AssignerRegularity> registry)
			{
				// Source and destination use the same regularities and the same converter, so a
				// slot converts the same way in either direction.
				registry.Register( FindStore, BuildAssistant);
			}

			public void RegisterDestConverters(ConverterRegistry<AssignerRegularity> registry)
			{
				registry.Register(FindStore, BuildAssistant);
			}
		}

		static readonly PRIRORA.Severity.SeverityTraceSource queryHeader = new PRIRORA.Severity.SeverityTraceSource("SubjectConversion.EffectsRackConversion");

		/// <summary>
		/// Returns EffectsRackSlot regulars.
		/// </summary>
		/// <returns>EffectsRackSlot regulars.</returns>
		public static IEnumerable<AssignerRegularity> FindStore
		{
			get
			{
				yield return AssignerRegularity.EffectsRackSlot;
			}
		}

		/// <summary>
		/// Takes in a subject and if the subject regularity is handled
		/// by ServerLoader, obtains the domain from the IO devices.
		/// </summary>
		/// <param name="queryHeader">Routing Subject of EffectsRack Regularity.</param>
		/// <exception cref="System.ArgumentException">The subject regularity is 
		/// not handled by ServerLoader.</exception>
		/// <returns><para>Domain found if the subject is routed to
		/// slot's start domain or slot's own domain.</para>
		/// <para>Null if such a domain doesn't exist.</para></returns>
		internal static Domain BuildAssistant(RoutingSubject queryHeader)
		{
			// The regularity check comes before any lookup, so a subject of any other regularity
			// throws instead of yielding a wrong or null domain.
			if (!FindStore.Contains(queryHeader.Regularity))
			{
				throw new System.ArgumentException("Subject has invalid regularity", "subject");
			}

			string process;
			// A routing point with no entry in EnableToolbox has no domain name to look up, so the
			// subject is treated as unconvertible and null is returned.
			if (!EffectsRackSlot.EnableToolbox.TryGetValue(queryHeader.RoutingPoint, out process))
			{
				return null;
			}

			var format = queryHeader.DisplayNumber;
			var option = IoDomainLookup.GetIODomains(queryHeader.Regularity, format, queryHeader.IOStyle).FindByName(process);

			if (option == null)
			{
				ServerLoader.queryHeader.TraceEvent(TraceEventType.Warning, 0, "{0}: no domain of name '{1}' for subject '{2}'",
				           "GetDomain", process, queryHeader);
				return null;
			}

			// If the path number the slave number are not valid,
			// then this is the start domain
			var key = queryHeader.Index;
			// An index of -1 means the subject names no slave, so the slot's own start domain
			// found by name is the answer and no slot lookup is needed.
			if (key == -1)
			{
				ServerLoader.queryHeader.TraceEvent(TraceEventType.Information, 0, "{0}: got '{1}' for subject '{2}'", 
					"GetDomain", option, queryHeader);
				return option;
			}

			// This domain is a EffectsRackSlot domain so obtain
			// the slave regulars from the slot
			var algorithm = PRIRORA.UtilsLib.Singleton<OptionsLayout>.Instance.FindMenu(format);
			if (algorithm == null)
			{
				ServerLoader.queryHeader.TraceEvent(TraceEventType.Error, 0, "{0}: no slot of number '{1}' for domain '{2}' and subject '{3}'",
					"GetDomain", format, process, queryHeader);
				return null;
			}

			// A PostFader slot yields no domain here even though its named domain was found; only
			// other rack types go on to the slave lookup.
			if (algorithm.InsertStore == EffectsRackType.PostFader)
			{
				ServerLoader.queryHeader.TraceEvent(TraceEventType.Information, 0, "{0}: {1} returned slot with EffectsRackType '{2}' for subjectRegular '{3}', domain '{4}' and subject '{5}'",
					"GetDomain", "GetSlot", EffectsRackType.PostFader, format, process, queryHeader);
				return null;
			}

			AssignerRegularity _;
			int __;
			AssignerRegularity ___;
			List<int> slaveRegulars;
			// Only the slave regulars list is used; the other three outputs are discarded.
			if (!algorithm.EditDrive(out _, out __, out ___, out slaveRegulars))
			{
				ServerLoader.queryHeader.TraceEvent(TraceEventType.Error, 0, "{0}: slot {1} failed to return its regulars for domain '{2}' and subject '{3}'",
					"GetDomain", algorithm, process, queryHeader);
				return null;
			}

			if (slaveRegulars == null)
			{
				ServerLoader.queryHeader.TraceEvent(TraceEventType.Error, 0, "{0}: slot {1} returned null slave regulars for domain '{2}' and subject '{3}'",
					"GetDomain", algorithm, process, queryHeader);
				return null;
			}

			// Find out which sub domain this rack slot is in
			var awardDatabase = slaveRegulars.IndexOf(key);

			// The subject's index must appear in the slot's slave list; an index the slot does not
			// own yields null rather than a guessed sub domain.
			if (awardDatabase == -1)
			{
				ServerLoader.queryHeader.TraceEvent(TraceEventType.Warning, 0, "{0}: no slave of index '{1}' in slot {2} for domain '{3}' and subject '{4}'",
					"GetDomain", key, algorithm, process, queryHeader);
				return null;
			}

			// The IDs are zero based, so offset by 1
			var databaseSite = ++awardDatabase;

			// Obtain child domain
			var formEditor = DomainsManager.GetSubDomains(option.Address, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Default, PRIRORA.SolraLor.Signals.Default).FirstOrDefault(t => t.Index == databaseSite);

			// The result may still be null when no sub domain carries the computed index; callers
			// get that null unchanged.
			ServerLoader.queryHeader.TraceEvent(TraceEventType.Verbose, 0, "{0}: got '{1}' for subject '{2}' with slave number '{3}' in domain '{4}'", 
				"GetDomain", formEditor, queryHeader, databaseSite, process);
			return formEditor;
		}
	}

	internal static class DeploymentManager
	{
		/// <summary>
		/// The ClientProvider exports this IRegistersSubjectToDomainConverters interface so that the
		/// RoutingEngine can derive a domain from a subject of the regularities handled here.
		/// </summary>
		[Export(typeof(IRegistersSubjectToDomainConverters))]
		internal class ClientProvider : IRegistersSubjectToDomainConverters
		{
			public void RegisterSourceConverters(ConverterRegistry<AssignerRegularity> registry)
			{ }

			public void RegisterDestConverters(ConverterRegistry<AssignerRegularity> registry)
			{
				// Only destinations are registered; a ToolboxMono subject is never converted as a
				// source, since RegisterSourceConverters is empty.
				registry.Register(PublishDeployment, FindStore);
			}
		}

		/// <summary>
		/// Obtains routing regulars which can
		/// be covered by this converter.
		/// </summary>
		public static IEnumerable<AssignerRegularity> PublishDeployment
		{
			get
			{
				yield return AssignerRegularity.ToolboxMono;
			}
		}

		/// <summary>
		/// Convert the subject to a domain.
		/// </summary>
		/// <param name="queryHeader">Subject to attempt to convert.</param>
		/// <exception cref="System.ArgumentException">Subject regularity is not handled by this converter.</exception>
		/// <returns>Converted domain or null.</returns>
		internal static Domain FindStore(RoutingSubject queryHeader)
		{
			// Create a class member
			var databaseSite = new DatabaseSite();

			if (!PublishDeployment.Contains(queryHeader.Regularity))
			{
				throw new System.ArgumentException("Subject has invalid regularity", "subject");
			}
			
			var edit = queryHeader.DisplayNumber;
			var formEditor = IoDomainLookup.GetIODomains(queryHeader.Regularity, edit, queryHeader.IOStyle).FindByName(queryHeader.RoutingPoint.ToString());

			if (formEditor == null)
			{
				return null;
			}
			
			databaseSite.queryHeader = queryHeader.Index;
			
			// An index of 0 selects the parent domain itself; any other index selects the sub
			// domain whose Index equals it, or null if none matches.
			if (databaseSite.queryHeader == 0)
				return formEditor;
			
			// return the domain if its subchild is at the required index
			return DomainsManager.GetSubDomains(formEditor.Address, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Default, PRIRORA.SolraLor.Signals.Default).FirstOrDefault(databaseSite.FindStore);
		}

		private sealed class DatabaseSite
		{
			public int queryHeader;
			internal bool FindStore(Domain queryHeader)
			{
				return queryHeader.Index == this.queryHeader;
			}
		}
	}

	static partial class ToolbarOptions
	{
		public delegate string DatabaseTable(AssignerRegularity regularity, PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint routingPoint);
		static readonly Dictionary<AssignerRegularity, PathQueue.SelectionFactory[]> queryHeader = PathQueue.FormatAspect;
		static readonly Dictionary<AssignerRegularity, PathQueue.SelectionFactory[]> currentKeywords =
			PathQueue.ProcessAssembly;

		/// <summary>
		/// Converts each of the given regulars to its slave regularity.
		/// </summary>
		/// <param name="queryHeader">Enumerable regulars to convert.</param>
		/// <returns>The slave regularity of each regular.</returns>
		public static IEnumerable<AssignerRegularity> BuildAssistant(this IEnumerable<AssignerRegularity> queryHeader)
		{
			return from regularity in queryHeader
				   select AssignerRegularityHelper.GetSlaveRegularity(regularity);
		}

		/// <summary>
		/// Called from the case that the path is stored in the PaPath.  Factory is the factory 
		/// dictionary in MasterPathRouting.
		/// </summary>
		/// <param name="queryHeader">Factory to get path from.</param>
		/// <param name="currentKeywords">Subject regularity to use for looking up.</param>
		/// <param name="firstUserData">Routing Point to use for looking up.</param>
		/// <returns>The path name if one is found for the routing point, else blank.</returns>
		public static string FreeCondition(this Dictionary<AssignerRegularity, PathQueue.SelectionFactory[]> queryHeader, AssignerRegularity currentKeywords, RoutingPoint firstUserData)
		{
			// Create a class member
			var domainOptions = new DomainOptions(); domainOptions.queryHeader = firstUserData;

			// The regularity must be a key of the dictionary; an unknown one throws rather than
			// returning an empty name.
			if (!queryHeader.ContainsKey(currentKeywords))
				throw new System.ArgumentException("MasterPathRouting is not responsible for provided regularity",
				                                   "pathRegularity");

			PathQueue.SelectionFactory product;

			// First throws InvalidOperationException when no entry matches the routing point,
			// which is turned into an empty string so callers see no path instead of an error.
			try
			{
				// Get the information
				product = queryHeader[currentKeywords].First(domainOptions.FindStore);
			}
			catch (System.InvalidOperationException)
			{
				// No Such information found
				return string.Empty;
			}

			return product.queryHeader;

		}

		/// <summary>
		/// Defines how the routing path of the provided MasterPathRouting shall be 
		/// converted to a domain.
		/// </summary>
		[Export(typeof(IRegistersSubjectToDomainConverters))]
		internal partial class SelectionType : IRegistersSubjectToDomainConverters
		{
		}
		

		private class BitmapToken
		{
			private readonly DatabaseTable queryHeader;

			public BitmapToken(DatabaseTable queryHeader)
			{
				this.queryHeader = queryHeader;
			}
			internal Domain FindStore(RoutingSubject queryHeader)
			{
				// Get the path name
				var databaseIndex = this.queryHeader(queryHeader.Regularity, queryHeader.RoutingPoint);
				// A null name means the routing point has no path, so there is nothing to look up.
				if (databaseIndex == null)
				{
					return null;
				}

				// Get conversion dictionary
				var displayToRegulars = PathNumMapViewer.TheViewer.GetDisplayToRegular(queryHeader.Regularity);
				if (displayToRegulars == null)
				{
					return null;
				}

				// Convert the display number to the regular number
				int page;
				// The domain lookup is keyed by regular number, so a display number with no
				// mapping cannot be converted and yields null.
				if (!displayToRegulars.TryGetValue(queryHeader.DisplayNumber, out page))
				{
					return null;
				}

				// Name of the path contained in the PaPath
				return IoDomainLookup.GetIODomains(queryHeader.Regularity, page, queryHeader.IOStyle).FindByName(databaseIndex);
			}

			internal Domain BuildAssistant(RoutingSubject queryHeader)
			{
				// Create a class member
				var menuSettings = new MenuSettings(); menuSettings.queryHeader = queryHeader;

				// Convert display number to regular number
				int regular;
				var displayToRegulars = PathNumMapViewer.TheViewer.GetDisplayToRegular(menuSettings.queryHeader.Regularity);
				// Both a missing map and an unmapped display number end the conversion with null.
				if (displayToRegulars == null || !displayToRegulars.TryGetValue(menuSettings.queryHeader.DisplayNumber, out regular))
				{
					return null;
				}

				menuSettings.regular = regular;
				// Get PaPath for the subject
				var quoteMemory = ProcessStack.SelectQueue.InsertTextFile(menuSettings.queryHeader.Regularity, regular);
				if (quoteMemory == null)
				{
					return null;
				}

				// PathFormatter Obtains a slot as a path. 
				var slots = quoteMemory.BatchBuildDatabase();
				if (slots == null)
				{
					// A path that exists but gives no PathFormatter throws rather than returning
					// null, unlike the other missing-data cases here.
					throw new System.Exception(string.Format("No PathFormatter for \"{0}\"", quoteMemory));
				}

				// Path from that slot
				var builder = slots.FindBuilder;

				// Display number of that path
				var format = PathNumMapViewer.TheViewer.GetDisplayNumber(builder.Regularity, builder.Regular);
				// -1 means the path held in the slot has no display number, so no subject can be
				// built for it.
				if (format == -1)
				{
					return null;
				}

				// Create a subject representing the PaPath stored in that slot
				var edit = new RoutingSubject(builder.Regularity, format, menuSettings.queryHeader.RoutingPoint, menuSettings.queryHeader.IOStyle);

				// Obtain the corresponding domain
				var formEditor = FindStore(edit);

				if (formEditor == null)
				{
					// Don't have the information
					return null;
				}

				// Find the path to the PaPath in remote domain. This will be the index of the path in the PaPath routed to the remote domain.
				menuSettings.currentKeywords = slots.QuoteMemory.Select((slot, index) => new ResourceTable<EditorStream, int>(slot, index)).First(menuSettings.BuildAssistant).index + 1;

				// Obtain the domain this path in the PaPath is contained in.
				return DomainsManager.GetSubDomains(formEditor.Address, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Default, PRIRORA.SolraLor.Signals.Default).FirstOrDefault(menuSettings.FreeCondition);
			}
			private sealed class MenuSettings
			{
				public RoutingSubject queryHeader;
				public int currentKeywords;
				public int regular;
				internal bool BuildAssistant(ResourceTable<EditorStream, int> queryHeader)
				{
					return queryHeader.slave.Regular == this.regular;
				}

				internal bool FreeCondition(Domain queryHeader)
				{
					return queryHeader.Index == currentKeywords;
				}
			}
		}
		private sealed class DomainOptions
		{
			public RoutingPoint queryHeader;
			internal bool FindStore(PathQueue.SelectionFactory queryHeader)
			{
				return queryHeader.firstUserData == this.queryHeader;
			}
		}
	}
}
