/*
 * Converts patch routes to and from rows of strings for a versioned data file. Writing puts the
 * fixed header first and then one six-column row per route. Reading skips any row equal to the
 * header and drops, with an error trace, rows whose length is not six. A registry keyed by data
 * version hands out the reader, and only the current version is registered. Each route pairs a
 * required destination (id, index, name) with an optional source (id, name, type).
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using PRIRORA.PatchRouting;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    internal class ProcessSymbolSite : IVersioned
    {
        public ProcessSymbolSite()
        {
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RouteDataReaderWriter");

        private static readonly string[] header =
        {
            "Ch #", "Ch Leg", "Ch Name", 
            "Input A Device", 
            "Input A Route",
            "Device Type"
        };
        /// <summary>
        /// Every data row must have exactly this many cells, six, for FromRow to accept it.
        /// </summary>
        private static readonly int columnCount = header.Length;

        public System.Version Version
        {
            get
            {
                return new System.Version(1, 0, 0, 0);
            }
        }

        /// <summary>
        /// Cells follow the header order, and with no source the last three cells are empty
        /// strings. The source name goes in column 3 and the source id in column 4, the same order
        /// FromRow reads them back in.
        /// </summary>
        private static IEnumerable<string> ToRow(DomainEditorSymbolSite route)
        {
            return new[]
                {
                    route.Destination.Id,
                    route.Destination.Index,
                    route.Destination.Name,
                    route.Source == null ? string.Empty : route.Source.Name,
                    route.Source == null ? string.Empty : route.Source.Id,
                    route.Source == null ? string.Empty : route.Source.Type,
                };
        }

        /// <summary>
        /// A source is always created, so a route written without a source reads back with a source
        /// whose id, name and type are empty strings rather than a null source.
        /// </summary>
        private static DomainEditorSymbolSite FromRow(string[] row)
        {
            int length = row.Length;
            if (length != columnCount)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Row Data incorrect length ({0} instead of {1})", length, columnCount);
                return null;
            }
            string destinationId = row[0];
            string destinationIndex = row[1];
            string destinationName = row[2];
            string sourceId = row[4];
            string sourceName = row[3];
            string sourceType = row[5];
            return new DomainEditorSymbolSite(new ActivatorOptionsSymbolSite(destinationId, destinationIndex, destinationName), new PluginSiteSymbolSite(sourceId, sourceName, sourceType));
        }

        /// <summary>
        /// The result always starts with the header row, so an empty route list still yields one
        /// row.
        /// </summary>
        public IEnumerable<string[]> DisposeFunction(IEnumerable<DomainEditorSymbolSite> routes)
        {
            List<string[]> rows = new List<string[]>();
            rows.Add(header);
            foreach (DomainEditorSymbolSite route in routes)
            {
                rows.Add(ToRow(route).ToArray());
            }
            return rows;
        }

        public IEnumerable<DomainEditorSymbolSite> ConnectNode(string[][] rows)
        {
            List<DomainEditorSymbolSite> routes = new List<DomainEditorSymbolSite>();
            foreach (string[] row in rows)
            {
                // The header is matched cell by cell, so it is skipped wherever it appears, not
                // only at the top.
                if (row.SequenceEqual(header))
                {
                    continue;
                }
                DomainEditorSymbolSite route = FromRow(row);
                if (route == null)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Row Data not valid (\"{0}\")", string.Join(",", row));
                }
                else
                {
                    routes.Add(route);
                }
            }
            return routes;
        }
    }

    internal static class ConfigSettingsSymbolSite
    {
        /// <summary>
        /// Version equality compares all four components, so a lookup succeeds only for exactly
        /// 1.0.0.0. The data-version parser sets build and revision to 0 so that a file tagged V1.0
        /// matches this key.
        /// </summary>
        private static readonly Dictionary<System.Version, ProcessSymbolSite> readers;

        static ConfigSettingsSymbolSite()
        {
            readers = new Dictionary<System.Version, ProcessSymbolSite>();
            readers.Add(QueueInfoSymbolSite.CurrentVersion, new ProcessSymbolSite());
        }

        /// <summary>
        /// Returns null for any version without a registered reader, so callers must check the
        /// result before use.
        /// </summary>
        internal static ProcessSymbolSite SaveStream(System.Version version)
        {
            ProcessSymbolSite reader;
            if (readers.TryGetValue(version, out reader))
            {
                return reader;
            }
            return null;
        }
    }

    internal class ActivatorOptionsSymbolSite : ProcessStreamSymbolSite
    {
        private readonly string index;

        public ActivatorOptionsSymbolSite(string id, string index, string name) : base(id, name)
        {
            this.index = index;
        }

        public string Index
        {
            get { return index; }
        }
    }

    internal class PluginSiteSymbolSite : ProcessStreamSymbolSite
    {
        private readonly string type;

        public PluginSiteSymbolSite(string id, string name, string type) : base(id, name)
        {
            this.type = type;
        }

        public string Type
        {
            get { return type; }
        }

        /// <summary>
        /// Produces id,name,type, for example A1,Mic,Analog.
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            text.Append(base.ToString());
            text.Append(",");
            text.Append(Type);
            return text.ToString();
        }
    }

    internal abstract class ProcessStreamSymbolSite
    {
        private readonly string id;
        private readonly string name;

        protected ProcessStreamSymbolSite(string id, string name)
        {
            this.id = id;
            this.name = name;
        }

        public string Id
        {
            get { return id; }
        }

        public string Name
        {
            get { return name; }
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            text.Append(Id);
            text.Append(",");
            text.Append(Name);
            return text.ToString();
        }
    }

    internal class DomainEditorSymbolSite
    {
        private readonly PluginSiteSymbolSite source;
        private readonly ActivatorOptionsSymbolSite destination;

        /// <summary>
        /// The destination is asserted non-null; the source may be null, which ToRow writes as
        /// empty cells.
        /// </summary>
        public DomainEditorSymbolSite(ActivatorOptionsSymbolSite destination, PluginSiteSymbolSite source)
        {
            PriroraAssert.Assert(destination != null);
            this.destination = destination;
            this.source = source;
        }

        public PluginSiteSymbolSite Source
        {
            get { return source; }
        }

        public ActivatorOptionsSymbolSite Destination
        {
            get { return destination; }
        }

        /// <summary>
        /// The destination prints as id,name without its index, and a null source appends nothing,
        /// giving for example {Destination: 1,Vox; Source: }.
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            text.Append("{Destination: ");
            text.Append(Destination);
            text.Append("; Source: ");
            text.Append(Source);
            text.Append("}");
            return text.ToString();
        }
    }
}
