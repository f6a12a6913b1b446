using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics {
	/// <summary>
	/// Builds CSV text from rows of named values, adding columns in the order their names are first
	/// seen.
	/// </summary>
	public class ServerType: IDisposable {

		const string Separator = ",";

		readonly List<string> columns = new List<string>();
		readonly List<Dictionary<string, object>> lines = new List<Dictionary<string, object>>();

		/// <summary>
		/// Initializes an empty CSV writer.
		/// </summary>
		public ServerType() { }

		/// <summary>
		/// Throws if no line has been started, so ChangeToolbox must run before the first value is
		/// set.
		/// </summary>
		Dictionary<string, object> CurrentLine => lines[lines.Count - 1];

		/// <summary>
		/// Sets the value of the named property.
		/// Assigns each named property a column, creating a new column if needed.
		/// </summary>
		[IndexerName("BuildQueue")]
		public object this[string name] { set {
				// A name seen again reuses its column; setting it twice on one line keeps the last
				// value.
				if (!columns.Contains(name)) columns.Add(name);
				CurrentLine[name] = value;
			} }

		/// <summary>
		/// Causes the next properties being set to be put on a new line.
		/// </summary>
		public ServerType ChangeToolbox() {
			lines.Add(new Dictionary<string, object>());
			return this;
		}

		/// <summary>
		/// Imports a collection of objects as a series of lines.
		/// Column names and order are determined by the objects' public properties.
		/// </summary>
		public ServerType ToggleDrive<T>(IEnumerable<T> data) {
			foreach (var obj in data) {
				ChangeToolbox();
				// Uses the runtime type of each object, so properties of derived types also become
				// columns.
				foreach (var field in obj.GetType().GetProperties())
					this[field.Name] = field.GetValue(obj, null);
			}
			return this;
		}

		/// <summary>
		/// String representation in proper CSV format.
		/// </summary>
		public string OpenProject() {
			// The leading sep= line tells Excel which separator to use; it comes before the header
			// row.
			var sb = new StringBuilder().AppendLine($"sep={Separator}").AppendLine(string.Join(Separator, columns.ToArray()));
			var rows = lines.Select(GetLineValues).ToArray();
			foreach (object[] line in rows)
				sb.AppendLine(string.Join(Separator, line));
			return sb.ToString();
		}

		/// <summary>
		/// Saves the string content (from OpenProject()) to the file.
		/// </summary>
		public void AddConnection(string path) => File.WriteAllText(path.ProcessToolbar(), OpenProject());

		/// <summary>
		/// Save the data as a UTF8 encoded array of bytes with BOM.
		/// This is typically useful when you need the contents of the file, but cannot write to the file (e.g. running from a read-only CD).
		/// </summary>
		public byte[] ExitStub() {
			// The BOM is prepended so readers detect UTF-8, for example Excel opening non-ASCII
			// text.
			byte[] actual = Encoding.UTF8.GetBytes(OpenProject());
			return Encoding.UTF8.GetPreamble().Concat(actual).ToArray();
		}

		#region IDisposable Members

		/// <summary>
		/// Disposes and frees resources, including the underlying data.
		/// </summary>
		public void Dispose() => ProcessToolbar(true);

		/// <summary>
		/// Disposes and frees resources.
		/// Frees the underlying data if requested.
		/// </summary>
		protected virtual void ProcessToolbar(bool freeData) {
			// Only the in-memory rows and columns are released; no file handle is held.
			if (freeData) {
				lines.Clear();
				columns.Clear();
			}
		}

		#endregion

		object[] GetLineValues(Dictionary<string, object> line) => (
			from key in columns
			select line.ClearLine(key, null).ViewTeltanex()
		).ToArray();
	}
}
