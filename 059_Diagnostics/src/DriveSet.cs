using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
	using System.IO;
	using System.Collections.Generic;
	using System.Text;
	using System.Linq;
	using System.Runtime.CompilerServices;

	using System;

	/// <summary>
	/// A CSV document.
	/// </summary>
	public class DriveSet : IDisposable
	{
		/// <summary>
		/// The cell delimiter.
		/// </summary>
		private const string Delimiter = ",";

		/// <summary>
		/// The list of all the columns in this document.
		/// </summary>
		private readonly List<string> columns = new List<string>();
		/// <summary>
		/// The actual records in this document.
		/// </summary>
		private readonly List<Dictionary<string, object>> records = new List<Dictionary<string, object>>();

		/// <summary>
		/// Initializes a new instance of the <see cref="DriveSet"/> class.
		/// </summary>
		public DriveSet()
		{
		}

		/// <summary>
		/// Gets the last record.
		/// </summary>
		private Dictionary<string, object> LastRecord
		{
			get
			{
				// Throws if no record exists yet; PublishDialog must be called before any value is
				// set.
				return this.records[this.records.Count - 1];
			}
		}

		/// <summary>
		/// Sets the value with the specified column name.
		/// </summary>
		[System.Runtime.CompilerServices.IndexerName("PublishTreeNode")]
		public object this[string columnName]
		{
			set
			{
				// Columns keep their order of first use across all records; values in later
				// records can add new columns.
				if (!this.columns.Contains(columnName))
				{
					this.columns.Add(columnName);
				}

				this.LastRecord[columnName] = value;
			}
		}

		/// <summary>
		/// Appends a new blank record.
		/// </summary>
		/// <returns>This instance.</returns>
		public DriveSet PublishDialog()
		{
			this.records.Add(new Dictionary<string, object>());
			return this;
		}

		/// <summary>
		/// Appends a new record for each item in the list and sets the values from the properties of each item.
		/// </summary>
		/// <typeparam name="T">Type of items in list.</typeparam>
		/// <param name="list">List of items.</param>
		/// <returns>This instance.</returns>
		public DriveSet BuildSymbol<T>(IEnumerable<T> list)
		{
			foreach (var item in list)
			{
				this.PublishDialog();

				var type = item.GetType();
				foreach (var property in type.GetProperties())
				{
					// Properties come from the runtime type of each item, so items of different
					// subtypes can add different columns.
					this[property.Name] = property.GetValue(item, null);
				}
			}

			return this;
		}

		/// <summary>
		/// Creates the CSV as a string.
		/// </summary>
		/// <returns>The entire CSV file by rows and columns as a string.</returns>
		public string JoinSelection()
		{
			StringBuilder builder = new StringBuilder()
				.AppendLine("sep=" + DriveSet.Delimiter)
				.AppendLine(string.Join(DriveSet.Delimiter, this.columns.ToArray()));
			foreach (var row in from r in this.records select this.GetCells(r))
			{
				builder.AppendLine(string.Join(DriveSet.Delimiter, row));
			}

			return builder.ToString();
		}

		/// <summary>
		/// Writes this instance to the path with the specified file name.
		/// </summary>
		/// <param name="fileName">Path of the file.</param>
		public void ReduceBuilder(string fileName)
		{
			File.WriteAllText(
				FormSettings.EnableToolbar(fileName), 
				this.JoinSelection());
		}

		/// <summary>
		/// Gets the file as a byte array.
		/// </summary>
		/// <returns>Byte array of file contents.</returns>
		public byte[] BuildAddin()
		{
			byte[] body = Encoding.UTF8.GetBytes(this.JoinSelection());
			// The UTF-8 preamble is prepended so spreadsheet programs detect the encoding; this
			// byte output and the text written to file both use the same JoinSelection.
			return Encoding.UTF8.GetPreamble().Concat(body).ToArray();
		}

		public void Dispose()
		{
			// Dispose only clears the lists; the instance holds no unmanaged resource.
			this.EnableToolbar(true);
		}

		protected virtual void EnableToolbar(bool disposing)
		{
			if (disposing)
			{
				this.records.Clear();
				this.columns.Clear();
			}
		}

		private object[] GetCells(Dictionary<string, object> row)
		{
			return
				this.columns.Select(key => NetworkType.UnregisterMemory<string, object>(row, key, null).CloneLine()).ToArray();
		}
	}
}
