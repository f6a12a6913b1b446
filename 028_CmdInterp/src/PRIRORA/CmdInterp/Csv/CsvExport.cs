/*
 * Collects objects as rows of named values and renders them as comma-separated text. AddRows
 * copies each object's public properties into a new row and adds unseen property names to a
 * shared, ordered column list. Export writes a delimiter hint, the header, and each row's values
 * in column order; the file and byte exports both build on it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text;
using JetBrains.Annotations;
using PRIRORA.UtilsLib;
using static PRIRORA.UtilsLib.DictionaryHelperFunctions;
using System.IO;

namespace PRIRORA.CmdInterp.Csv {
  // this is a simple CSV exporter class. The CSV export can be written to file in a disposable way.
  public class CsvExport : IDisposable {
    [NotNull]
    const string Separator = ",";

    /// <summary>
    /// Columns keep first-seen order across all rows, and a row lacking a column still gets an
    /// empty cell there.
    /// </summary>
    [NotNull]
    readonly List<string> m_fields = new List<string>();

    [NotNull]
    readonly List<Dictionary<string, object>> m_rows = new List<Dictionary<string, object>>();

    [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
    public CsvExport() {}

    /// <summary>
    /// Throws if AddRow has not been called yet, because the index would be -1.
    /// </summary>
    [NotNull, ItemNotNull]
    Dictionary<string, object> CurrentRow => m_rows[m_rows.Count - 1];

    void SetNamedFieldInCurrentRow(string field, object value) {
      if (!m_fields.Contains(field)) {
        m_fields.Add(field);
      }

      CurrentRow[field] = value;
    }

    [NotNull]
    public CsvExport AddRow() {
      m_rows.Add(new Dictionary<string, object>());
      return this;
    }

    [NotNull]
    public CsvExport AddRows<T>([NotNull, InstantHandle] IEnumerable<T> objects) {
      PriroraAssert.Assert(objects != null, "CsvExport.AddRows: objects cannot be null!");
      foreach (var o in objects) {
        AddRow();
        // Reads the runtime type, so properties of derived types become columns too; a null
        // element throws here.
        foreach (var prop in o.GetType().GetProperties()) {
          SetNamedFieldInCurrentRow(prop.Name, prop.GetValue(o, null));
        }
      }

      return this;
    }

    [NotNull]
    public string Export() {
      // The sep= line tells spreadsheet readers which delimiter to use, and header names are
      // joined without quoting.
      var builder =
          new StringBuilder().Append("sep=").AppendLine(Separator).AppendLine(string.Join(Separator, m_fields.ToArray()));
      foreach (var values in m_rows.Select(row =>
          m_fields.Select(field => row.TryGetValueOrDefault(field).MakeValueCsvFriendly()).ToArray())) {
        builder.AppendLine(string.Join(Separator, values));
      }

      return builder.ToString();
    }

    [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
    public void ExportToFile([NotNull] string path) {
      PriroraAssert.Assert(!string.IsNullOrEmpty(path), "CsvExport.ExportFile: path must not be null or empty");
      // PrepareCsvFilePath appends .csv when it is missing, so the written file name can differ
      // from path.
      File.WriteAllText(path.PrepareCsvFilePath(), Export());
    }

    [NotNull]
    public byte[] ExportToBytes() {
      var data = Encoding.UTF8.GetBytes(Export());
      // Prepends the UTF-8 byte order mark so readers detect the encoding, since Export's string
      // carries none.
      var bytes = Encoding.UTF8.GetPreamble().Concat(data).ToArray();
      PriroraAssert.Assert(bytes != null, "CsvExport.ExportToBytes: result should not be null!");
      return bytes;
    }

    [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly")]
    [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
    public void Dispose() {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing) {
      if (disposing) {
        m_rows.Clear();
        m_fields.Clear();
      }
    }
  }
}
