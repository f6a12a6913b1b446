/*
 * Collects rows of named values and writes them as CSV text. Export reads each item's public
 * properties by reflection into a new record. The indexer adds unseen names to headerFields, so
 * each column is listed once, in first-seen order. Serialize writes a "sep=," line, then the
 * header, then each record with its values put in header order by SortRecord and formatted by
 * ToCSVString. ExportToFile and ToBytes both build on Serialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace PRIRORA.Diagnostics
	{
    public class GroupAttribute : IDisposable
        {
        private const string delineator = ",";

        private readonly List<string> headerFields;
        private readonly List<Dictionary<string, object>> csvRecords;

        public GroupAttribute()
            {
            this.headerFields = new List<string>();
            this.csvRecords = new List<Dictionary<string, object>>();
            }

        private Dictionary<string, object> CurrentRecord
            {
            get
                {
                // Requires NewRecord to have been called first; with no records this indexes -1
                // and List throws ArgumentOutOfRangeException.
                return this.csvRecords[this.csvRecords.Count - 1];
                }
            }

        public object this[string fieldName]
            {
            set
                {
                if ( this.headerFields.Contains( fieldName ) == false )
                    {
                    this.headerFields.Add( fieldName );
                    }

                // Setting the same field twice in one record keeps the last value, while the
                // header still lists it once.
                this.CurrentRecord[fieldName] = value;
                }
            }

        public GroupAttribute NewRecord()
            {
            this.csvRecords.Add( new Dictionary<string, object>() );
            return this;
            }

        public GroupAttribute Export<T>( IEnumerable<T> source )
            {
            foreach ( T item in source )
                {
                this.NewRecord();
                // Uses the runtime type rather than T, so items of derived types add their extra
                // properties as extra columns.
                PropertyInfo[] props = item.GetType().GetProperties();
                foreach ( PropertyInfo prop in props )
                    {
                    this[prop.Name] = prop.GetValue( item, null );
                    }
                }

            return this;
            }

        public string Serialize()
            {
            var body = new StringBuilder()
                .AppendLine( "sep=" + delineator )
                .AppendLine( string.Join( delineator, this.headerFields.ToArray() ) );

            // Records are formatted only after all columns are known. For example, if item A has
            // {X} and item B has {X,Y}, the header is "X,Y" and A's row ends with an empty cell.
            foreach ( object[] record in this.csvRecords.Select( this.SortRecord ) )
                {
                body.AppendLine( string.Join( delineator, record ) );
                }

            return body.ToString();
            }

        public void ExportToFile( string filepath )
            {
            File.WriteAllText( filepath.EnsureValidCSVFilepath(), this.Serialize() );
            }

        public byte[] ToBytes()
            {
            byte[] actualBytes = Encoding.UTF8.GetBytes( this.Serialize() );
            // Prepends the UTF-8 byte order mark so the returned bytes begin with it, ahead of the
            // encoded text.
            return Encoding.UTF8.GetPreamble().Concat( actualBytes ).ToArray();
            }

        public void Dispose()
            {
            this.Dispose( true );
            }

        // sort columns in the same order as the headerFields
        private object[] SortRecord( Dictionary<string, object> record )
            {
            // Values are emitted in header order; fields absent from the record are left empty.
            return this.headerFields
                .Select( fieldName => Utils.CommandSiteServerLayout.EnablePane<string, object>( record, fieldName, null ).ToCSVString() )
                .ToArray();
            }

        protected virtual void Dispose( bool disposing )
            {
            if ( disposing == true )
                {
                // Drops all collected rows and columns; after this, NewRecord must be called again
                // before the indexer is used.
                this.csvRecords.Clear();
                this.headerFields.Clear();
                }
            }
        }
	}
