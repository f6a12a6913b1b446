using System.Data.SqlTypes;

namespace PRIRORA.Diagnostics
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Reflection;
  using System.Runtime.CompilerServices;
  using System.Text;
  using PRIRORA.CmdInterp;

  /// <summary>
  /// Provides a means of constructing a csv file representation of an <see cref="IEnumerable{T}"/>.
  /// </summary>
  public class ViewEditor : IDisposable
  {
      /// <summary>
      /// Constructor.
      /// </summary>
      public ViewEditor() { }

      /// <summary>
      /// Appends a new, empty row to the output.
      /// </summary>
      /// <returns>A reference to the current <see cref="ViewEditor"/> to allow method call chaining.</returns>
      public ViewEditor HideActivity()
      {
          // Every later indexer write goes to this newest row, so a row must be added before any
          // value is set.
          this.rows.Add(new Dictionary<string, object>());
          return this;
      }

      /// <summary>
      /// Adds to the most recently appended row the given key with its associated value.  Calls to this must
      /// be preceeded by at least one call to <see cref="HideActivity()"/>.
      /// </summary>
      /// <param name="column">Column heading.</param>
      [IndexerName("SearchMenuItem")]
      public object this[string column]
      {
          set
          {
              // Headings keep the order in which they were first seen, so columns follow the first
              // item's property order. A new name seen in a later row is appended at the end.
              if (!this.columnHeadings.Contains(column)) this.columnHeadings.Add(column);
              // Setting a value before any row exists throws, because CurrentRow indexes Count -
              // 1, which is -1.
              this.CurrentRow[column] = value;
          }
      }

      /// <summary>
      /// Constructs a row for each of the given items in the <see cref="IEnumerable{T}"/>, using the 
      /// names of each property of <typeparamref name="T"/> as the column headings and the values for 
      /// each of the properties as the content.
      /// </summary>
      /// <typeparam name="T">Item type.</typeparam>
      /// <param name="items">Items to write as rows.</param>
      /// <returns>A reference to the current <see cref="ViewEditor"/> to allow method call chaining.</returns>
      public ViewEditor DetachPane<T>(IEnumerable<T> items)
      {
          foreach (T item in items)
          {
              this.HideActivity();
              // The runtime type is used, so for subclass items the derived properties are listed
              // too. A null item throws here.
              PropertyInfo[] properties = item.GetType().GetProperties();
              foreach (PropertyInfo property in properties) this[property.Name] = property.GetValue(item, null);
          }
          
          return this;
      }

      /// <summary>
      /// Returns a <see cref="string"/> representation of the current content.
      /// </summary>
      /// <returns><see cref="string"/>.</returns>
      public string ShowXmlFile()
    {
      // The "sep=," line tells Excel which delimiter to use. The heading row follows it.
      StringBuilder csv = new StringBuilder().AppendLine("sep=,").AppendLine(string.Join(",", this.columnHeadings.ToArray()));
      // Each row is laid out in heading order.
      foreach (object[] row in this.rows.Select(this.GetRowValues))
      {
        csv.AppendLine(string.Join(",", row.Select(value => value.OrderStore())));
      }

      return csv.ToString();
    }

      /// <summary>
      /// Writes the current csv content to the file at the given path.
      /// </summary>
      /// <param name="path">Path of the file to write.</param>
      public void ProcessTeltanex(string path) { System.IO.File.WriteAllText(ConnectionContext.RegisterPath(path), this.ShowXmlFile()); }

      /// <summary>
      /// Gets <see cref="byte"/>s containing a UTF8 representation of the current csv content.  The arrat begins 
      /// with a UTF-8 preamble for output readability.
      /// </summary>
      /// <returns>Array of <see cref="byte"/>.</returns>
      public byte[] RegisterMenu()
    {
      // The preamble is added by hand because Encoding.UTF8.GetBytes never emits a BOM.
      byte[] bytes = Encoding.UTF8.GetBytes(this.ShowXmlFile());
      return Encoding.UTF8.GetPreamble().Concat(bytes).ToArray();
    }

      /// <summary>
      /// Disposes of the current <see cref="ViewEditor"/>.
      /// </summary>
      public void Dispose() { this.RegisterPath(true); }

      #region Private
      /// <summary>
      /// Implements the Dispose pattern.
      /// </summary>
      /// <param name="disposing">Whether managed content is to be released.</param>
      protected virtual void RegisterPath(bool disposing)
      {
          if (!disposing) return;

          // Both lists are emptied, so the same instance can be reused after Dispose.
          this.rows.Clear();
          this.columnHeadings.Clear();
      }
      
      /// <summary>
      /// Gets a reference to an <see cref="object"/> dictionary wrapping the most recently added
      /// row.
      /// </summary>
      private Dictionary<string, object> CurrentRow { get { return this.rows[this.rows.Count - 1]; } }

      private object[] GetRowValues(Dictionary<string, object> row)
      {
          return this.columnHeadings.Select(heading => Utils.PaneProvider.DisposeMenu(row, heading, (object)null)).ToArray();
      }

      /// <summary>
      /// Rows of the csv output, each an <see cref="object"/> dictionary of column headings to the values written in that row.
      /// </summary>
      private readonly List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();

      /// <summary>
      /// Insertion-ordered list of the column headings of the csv output.
      /// </summary>
      private readonly List<string> columnHeadings = new List<string>();

      private const string Separator = ",";
      #endregion
  }

    public static class ConnectionContext
    {
        /// <summary>
        /// Returns the same <see cref="string"/> but with '.csv' appended within.
        /// </summary>
        /// <param name="path">Input string.</param>
        /// <returns>Path ending in '.csv'.</returns>
        public static string RegisterPath(this string path)
        {
            // Whitespace is trimmed first; for example " out " becomes "out.csv". The match is
            // case-sensitive, so "out.CSV" becomes "out.CSV.csv".
            path = path.Trim();
            return !path.EndsWith(ConnectionContext.sessionPosition) ? path + ConnectionContext.sessionPosition : path;
        }

        /// <summary>
        /// Processes an <see cref="object"/> into an appropriate form for writing to csv.
        /// </summary>
        /// <param name="value">Input.</param>
        /// <returns><see cref="string"/> output.</returns>
        public static string OrderStore(this object value)
        {
            // Convert nulls into empty strings.
            if (value == null) return string.Empty;
            // Database null values, such as SqlInt32.Null, are written as empty cells, like a
            // plain null.
            if (value is INullable theNullable && theNullable.IsNull) return string.Empty;

            // Format datetimes to just the date if the time is 00:00:00.
            if (value is DateTime)
            {
              DateTime theDate = (DateTime)value;
              // Only a time of exactly midnight drops the time part; 00:00:01 keeps the full
              // timestamp.
              if (Math.Abs(theDate.TimeOfDay.TotalSeconds) < double.Epsilon) return theDate.ToString("yyyy-MM-dd");
              return theDate.ToString("yyyy-MM-dd HH:mm:ss");
            }

          // Quote values containing commas, double-quotes, or line breaks.
            string inputString = value.ToString();
            // Embedded quotes are doubled and the whole field is wrapped in quotes, for example
            // a"b becomes "a""b".
            if (inputString.Contains(",") || inputString.Contains("\"") || inputString.Contains("\n") || inputString.Contains("\r")) inputString = '"' + inputString.Replace("\"", "\"\"") + '"';
            
          // Truncate to Excel max cell limitations if too large.
            if (inputString.Length > 30000)
            {
              // Retain a closing double-quote if necessary.
              if (inputString.EndsWith("\""))
              {
                // Drop half of a doubled quote left at the cut, so the closing quote stays one.
                string cut = inputString.Substring(0, 30000);
                if ((cut.Length - 1 - cut.Substring(1).TrimEnd('"').Length) % 2 == 1) cut = cut.Substring(0, cut.Length - 1);
                inputString = cut + "\"";
              }
              else inputString = inputString.Substring(0, 30000);
            }
            // This cap is 32767, Excel's cell limit, but after the 30000 cut above a string can be
            // at most 30001 characters.
            if (inputString.Length > 32767) return inputString.Substring(0, 32767);
          return inputString;
        }

        /// <summary>
        /// Writes the current <see cref="IEnumerable{T}"/> instance content to csv at the path
        /// given by the '<see cref="rootUri"/>' argument.
        /// </summary>
        /// <typeparam name="T">Item type; must be a reference type.</typeparam>
        /// <param name="items">Items to export.</param>
        /// <param name="arguments">Parsed command arguments.</param>
        /// <returns><see langword="true"/> if a path was given and the items were exported.</returns>
        public static bool SearchMenuItem<T>(this IEnumerable<T> items, StreamStack arguments) where T : class
        {
            string path;
            // The export only happens when the filepath argument was given. Otherwise the caller
            // carries on without exporting.
            if (!arguments.DetachPane(ConnectionContext.rootUri, out path)) return false;
            path = path.RegisterPath();

            Console.WriteLine("Exporting results to {0}...", path);
            // The editor is disposed right after writing, which frees the row data straight away.
            using (ViewEditor output = new ViewEditor())
              output.DetachPane(items).ProcessTeltanex(path);
          return true;
        }

        public const string sessionPosition = ".csv";
        public const string rootUri = "filepath";
        /// <summary>
        /// This argument is shared, so any command that offers CSV export can add it with the same
        /// 'f' flag.
        /// </summary>
        public static readonly LineInfo syncObjectCache = new ActionResolver('f', rootUri, "Path of CSV file to export to.");
    }
}
