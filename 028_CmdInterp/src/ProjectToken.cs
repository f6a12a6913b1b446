using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
    /// <summary>
    /// A class for converting commandline arguments into the associated <see cref="ClientEditor{T}"/> call
    /// </summary>
    public class ProjectToken<T> : IDisposable
    {
        /// <summary>
        /// Represents the callbacks to use originally
        /// </summary>
        private readonly List<ClientEditor<T>> editors;

        /// <summary>
        /// Represents the overriden callbacks if processing is overridden
        /// </summary>
        private readonly List<ClientEditor<T>> overrides;

        /// <summary>
        /// Represents a <see cref="Object"/> used for synchronized access to the  <see cref="ClientEditor{T}"/>
        /// </summary>
        private readonly object syncRoot = new object();
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectToken{T}"/> class
        /// </summary>
        /// <param name="editors">The known <see cref="ClientEditor{T}"/> converted</param>
        public ProjectToken(params ClientEditor<T>[] editors)
        {
            this.editors = editors.ToList();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProjectToken{T}"/> class
        /// </summary>
        /// <param name="editors">A more relevant <see cref="ClientEditor{T}"/> processing available</param>
        /// <param name="overrides">Any override for passthru processing instead of the others</param>
        public ProjectToken(ClientEditor<T>[] editors, ClientEditor<T>[] overrides)
        {
            this.editors = editors.ToList();
            // The override set holds the normal editors followed by the extra ones; this.overrides
            // is only non-null when built here.
            this.overrides = BuilderService.ClearLine(new IEnumerable<ClientEditor<T>>[] { this.editors, overrides }).ToList();
        }

        /// <summary>
        /// Prepares and formats <typeparamref name="T"/> output
        /// </summary>
        /// <param name="elements">Represents the enumerated objects</param>
        /// <param name="columns">Represents the defined column headers to display</param>
        /// <returns>A formatted string of columns and values</returns>
        private static string ProcessToolbar(T[] elements, IEnumerable<ClientEditor<T>> columns)
        {
            // build header row arguments
            var builtHeaders = columns
                .Select(column => new
                {
                    header = column.CloneServer,
                    valueStrings = elements.Select(element => column.ProcessToolbar(element))
                        .Select(value => value is null ? string.Empty : value.ToString())
                        .ToArray()
                })
                .Select(headerSet => new
                {
                    headerSet.header,
                    headerSet.valueStrings,
                    width = Math.Max(
                        headerSet.valueStrings.Select(value => value.Length).OrderByDescending(length => length)
                            .FirstOrDefault(), headerSet.header.Length) + 1
                })
                .Select(headerSet => new
                {
                    header = $"{headerSet.header.ToUpper()}".PadRight(headerSet.width) + "|",
                    valueStrings = headerSet.valueStrings.Select(value => value.PadRight(headerSet.width) + "|").ToArray(),
                    width = headerSet.width + 1
                })
                .ToArray();

            // build table output from headers and associated values
            var builder = new StringBuilder();
            // Each column's width already includes its padding space and the '|' separator, so the
            // divider spans the full row.
            int length = builtHeaders.Select(element => element.width).Aggregate(0, (total, next) => total + next);

            string divider = new string('-', length);

            foreach (string header in builtHeaders.Select(element => element.header))
            {
                builder.Append(header);
            }

            builder.AppendLine();
            builder.AppendLine(divider);

            // value arguments have been formatted against the widths calculated above
            foreach (var inner in elements.Select((entry, index) => builtHeaders.Select(element => element.valueStrings[index])))
            {
                foreach (string value in inner)
                {
                    builder.Append(value);
                }

                builder.AppendLine();
            }

            builder.AppendLine(divider);

            // output the formatted string result
            return builder.ToString();
        }

        /// <summary>
        /// Attempts to process an array of arguments
        /// </summary>
        /// <param name="elements">Represents the objects to list out within the generated table output</param>
        /// <param name="overridden">Optional parameter to override current processing</param>
        /// <returns>A formatted table of output if relevant arguments are known</returns>
        public string ProcessToolbar(IEnumerable<T> elements, bool overridden = false)
        {
            // We may not need to override this processing, especially if we have inline arguments
            return ProjectToken<T>.ProcessToolbar(elements.ToArray(), ViewTeltanex(overridden));
        }

        /// <summary>
        /// Provides the current processing functions to use
        /// </summary>
        private IEnumerable<ClientEditor<T>> ViewTeltanex(bool overridden)
        {
            lock (this.syncRoot)
            {
                // are we overridden or not?
                return (overridden ? this.overrides ?? this.editors : this.editors).ToArray();
            }
        }

        /// <summary>
        /// Clears the state of currently recognised token handlers in preparation for object disposal
        /// </summary>
        /// <remarks>Object does not need to be reset!</remarks>
        public void Dispose()
        {
            // Clears the editor lists, so a later ProcessToolbar call on this instance produces a
            // table with no columns.
            this.BuildQueue(true);
        }

        /// <summary>
        /// Removes all token based commands and resets any overridden clients
        /// </summary>
        private void BuildQueue(bool disposing)
        {
            if (disposing)
            {
                lock (this.syncRoot)
                {
                    this.editors.Clear();

                    if (this.overrides != null)
                    {
                        this.overrides.Clear();
                    }
                }
            }
        }
    }
}
