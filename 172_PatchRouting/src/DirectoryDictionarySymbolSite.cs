/*
 * Translates patches in both directions between channel descriptions and network addresses. Import
 * (DisposeFunction) resolves each patch's destination with the single destination translator and
 * its source by asking all three source translators. It keeps a patch only when exactly one source
 * answers, and collects the address pairs in a ReferenceTreeSymbolSite. Export (ConnectNode) does
 * the reverse for domain/route pairs and produces DomainEditorSymbolSite objects. Failures are
 * traced, and those that come with an error text are also posted to the status bar, with import
 * messages naming the channel.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

#pragma warning disable 1591

namespace PatchRouting
{
	internal class DirectoryDictionarySymbolSite
	{
		private readonly ContextHelperSymbolSite destinationTranslator = new DirectoryEditorSymbolSite();
		/// <summary>
		/// ToList fully enumerates the Select, so every translator is consulted for every patch and
		/// each one may post its own error. Order only affects the sequence of those messages,
		/// because more than one match rejects the patch anyway.
		/// </summary>
		private readonly MemorySetSymbolSite[] sourceTranslators = { new OutlineListSymbolSite(), new ProjectCollectionSymbolSite(), new DeploymentEditorSymbolSite() };

		private static readonly SeverityTraceSource Tracer = new SeverityTraceSource("Translator");

		/// <summary>
		/// Joins whichever parts are present. For destination Id 3, Index 2, action "patch not
		/// imported" and reason "incomplete data" it gives "Channel 3.2 patch not imported:
		/// incomplete data". With no patch it starts at the action.
		/// </summary>
		private string BuildImportMessage(DomainEditorSymbolSite patch, string action, string reason)
		{
			StringBuilder message = new StringBuilder();

			if (patch != null)
			{
				message.Append("Channel ");
				message.Append(patch.Destination.Id);

				if (!string.IsNullOrEmpty(patch.Destination.Index))
				{
					message.Append(".");
					message.Append(patch.Destination.Index);
				}
			}
			if (!String.IsNullOrEmpty(action))
			{
				if (message.Length > 0)
				{
					message.Append(" ");
				}

				message.Append(action);
			}

			if (!String.IsNullOrEmpty(reason))
			{
				if (message.Length > 0)
				{
					message.Append(": ");
				}

				message.Append(reason);
			}

			return message.ToString();
		}

		/// <summary>
		/// Produces only the action and the reason joined by ": ", for example "patch not exported:
		/// X not found", with no channel prefix.
		/// </summary>
		private string BuildExportMessage(KeyValuePair<Domain, Route> route, string action, string reason)
		{
			StringBuilder message = new StringBuilder();

			if (!String.IsNullOrEmpty(action))
			{
				if (message.Length > 0)
				{
					message.Append(" ");
				}

				message.Append(action);
			}

			if (!String.IsNullOrEmpty(reason))
			{
				if (message.Length > 0)
				{
					message.Append(": ");
				}

				message.Append(reason);
			}

			return message.ToString();
		}

		//Decode Channel Mapping and names
		public List<ToolboxStreamSymbolSite> DisposeFunction(IEnumerable<DomainEditorSymbolSite> patches)
		{
			ReferenceTreeSymbolSite builder = new ReferenceTreeSymbolSite();

			foreach (DomainEditorSymbolSite patch in patches)
			{
				ImportSourceResolver resolver = new ImportSourceResolver {
					Owner = this,
					Patch = patch
				};

				// A missing or fully masked destination address drops the patch. A status bar
				// message appears only when the translator set an error text.
				Address? destination = destinationTranslator.DisconnectBitmap(resolver.Patch.Destination, out string error);

				if (!destination.HasValue || destination.Value.IsFullyMasked)
				{
					Tracer.TraceEvent(TraceEventType.Information, 0, "No Destination found for {0}", resolver.Patch.Destination);

					if (error != null)
					{
						StatusBar.SendMessage(new ErrorMsgEventArgs(BuildImportMessage(resolver.Patch, "patch not imported", error)));
					}
				}
				else if ("none".Equals(resolver.Patch.Source.Id?.ToLower()))
				{
					// A source Id of "none", in any letter case, stores the destination with a
					// fully masked source instead of resolving one.
					builder.SaveStream(Address.FullyMasked, destination.Value);
				}
				else if (!String.IsNullOrEmpty(resolver.Patch.Source.Name) && !String.IsNullOrEmpty(resolver.Patch.Source.Id))
				{
					// Null results are dropped, so exactly one translator must recognise the
					// source. Zero or several matches leave the patch out with only a trace entry.
					List<Address?> sources = sourceTranslators.Select(resolver.Resolve).Where(d => d.HasValue).ToList();
					Address? source = sources.FirstOrDefault();

					if (!source.HasValue)
					{
						Tracer.TraceEvent(TraceEventType.Information, 0, "No Sources found for {0}", resolver.Patch.Source);
					}
					else if (sources.Count != 1)
					{
						Tracer.TraceEvent(TraceEventType.Error, 0, "Multiple Possible Sources found for {0}", resolver.Patch.Source);
					}
					else
					{
						builder.SaveStream(source.Value, destination.Value);
					}
				}
				else
				{
					// Reached when the source name or id is empty and the id is not "none".
					StatusBar.SendMessage(new ErrorMsgEventArgs(BuildImportMessage(resolver.Patch, "patch not imported", "incomplete data")));
				}
			}

			return builder.RouteSpecifications;
		}

		/// <summary>
		/// Holds the current patch and owner so the lookup can be passed to Select as a method
		/// group and still report errors against that patch.
		/// </summary>
		private sealed class ImportSourceResolver
		{
			public DomainEditorSymbolSite Patch;
			public DirectoryDictionarySymbolSite Owner;

			internal Address? Resolve(MemorySetSymbolSite translator)
			{
				Address? source = translator.UncheckAssembly(Patch.Source, out string error);

				if (!source.HasValue && error != null)
				{
					StatusBar.SendMessage(new ErrorMsgEventArgs(Owner.BuildImportMessage(Patch, "patch not imported", error)));
				}

				return source;
			}
		}

		//Decode Names and Channel Mapping
		public IEnumerable<DomainEditorSymbolSite> ConnectNode(IEnumerable<KeyValuePair<Domain, Route>> routes)
		{
			List<DomainEditorSymbolSite> patches = new List<DomainEditorSymbolSite>();

			foreach (KeyValuePair<Domain, Route> route in routes)
			{
				ExportSourceResolver resolver = new ExportSourceResolver {
					Owner = this,
					Route = route
				};

				// Entries without a domain are skipped. A domain with a null route still yields a
				// patch, with a null source.
				if (resolver.Route.Key == null)
				{
					Tracer.TraceEvent(TraceEventType.Information, 0, "No Destination Address provided");

					continue;
				}

				ActivatorOptionsSymbolSite destination = destinationTranslator.RebuildPath(resolver.Route.Key.Address, out string error);

				if (destination == null)
				{
					Tracer.TraceEvent(TraceEventType.Information, 0, "No Destination found for {0}", resolver.Route.Key.Address);

					if (error != null)
					{
						StatusBar.SendMessage(new ErrorMsgEventArgs(BuildExportMessage(resolver.Route, "patch not exported", error)));
					}

					continue;
				}

				PluginSiteSymbolSite source = null;

				if (resolver.Route.Value?.Source != null)
				{
					// Same rule as import: exactly one source translator must recognise the
					// address, otherwise the route is skipped.
					List<PluginSiteSymbolSite> sources = sourceTranslators.Select(resolver.Resolve).WhereNotNull().ToList();
					if (sources.Count < 1)
					{
						Tracer.TraceEvent(TraceEventType.Information, 0, "No Sources found for {0}", resolver.Route.Value.Source.Address);

						continue;
					}

					if (sources.Count > 1)
					{
						Tracer.TraceEvent(TraceEventType.Error, 0, "Multiple Possible Sources found for {0}", resolver.Route.Value.Source.Address);

						continue;
					}

					source = sources.First();
				}

				patches.Add(new DomainEditorSymbolSite(destination, source));
			}

			return patches;
		}

		private sealed class ExportSourceResolver
		{
			public KeyValuePair<Domain, Route> Route;
			public DirectoryDictionarySymbolSite Owner;

			internal PluginSiteSymbolSite Resolve(MemorySetSymbolSite translator)
			{
				// Only called after ConnectNode has checked that Route.Value.Source is non-null.
				PluginSiteSymbolSite source = translator.ChangeCommand(Route.Value.Source.Address, out string error);

				if (source == null && error != null)
				{
					StatusBar.SendMessage(new ErrorMsgEventArgs(Owner.BuildExportMessage(Route, "patch not exported", error)));
				}

				return source;
			}
		}
	}
}
