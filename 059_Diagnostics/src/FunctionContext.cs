using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;


namespace PRIRORA.Diagnostics
{
    public static class FunctionContext
    {
        public const string CsvExtension = ".csv";

        public const string FilePathArgName = "filepath";
        public static readonly BookmarkCollection FilePathFlag = new ToolboxSerializer( 'f', FilePathArgName, "Path of CSV file to export to." );



        /// <summary>
        /// Appends ".csv" unless the trimmed path already ends with it. The check is
        /// case-sensitive, so "out.CSV" becomes "out.CSV.csv".
        /// </summary>
        public static string QuoteControl( this string path )
        {
            path = path.Trim();
            if( !path.EndsWith( CsvExtension ) )
                return path + CsvExtension;
            return path;
        }
        /// <summary>
        /// Formats one value as a CSV cell: null and SQL-null become empty, and dates with no time
        /// part drop the time.
        /// </summary>
        public static string JoinPage( this object obj )
        {
            if( obj == null )
                return string.Empty;
            if( ( obj is System.Data.SqlTypes.INullable ) && ( (System.Data.SqlTypes.INullable)obj ).IsNull )
                return string.Empty;
            if( obj is DateTime )
            {
                var dt = (DateTime)obj;
                // A time of exactly midnight is treated as date-only, e.g. 2020-01-05 00:00:00
                // becomes "2020-01-05".
                if( Math.Abs( dt.TimeOfDay.TotalSeconds ) < double.Epsilon )
                    return dt.ToString( "yyyy-MM-dd" );
                else
                    return dt.ToString( "yyyy-MM-dd HH:mm:ss" );
            }

            var str = obj.ToString();
            // Follows CSV quoting: a value containing a comma, quote or line break is wrapped in
            // quotes, with inner quotes doubled, e.g. a"b becomes "a""b".
            if( ( str.Contains( "," )  ) || 
                ( str.Contains( @"""" ) ) || 
                ( str.Contains( "\n" ) ) || 
                ( str.Contains( "\r" ) ) )
                str = '"' + str.Replace( @"""", @"""""" ) + '"';

            // Excel dislikes cells with values exceeding 32,767 characters, and actually seems to crash if cells
            // with values exceeding 32,767 characters are copied and pasted.
            if( str.Length > 30000 )
            {
                // Don't simply truncate because we could slice in the middle of an escaped value
                if( str.EndsWith( "\"" ) )
                {
                    var cut = str.Substring( 0, 30000 );
                    // Inner quotes come in pairs, so an odd run of trailing quotes means a pair was split
                    int trailing = 0;
                    while( trailing < cut.Length - 1 && cut[cut.Length - 1 - trailing] == '"' )
                        trailing++;
                    if( trailing % 2 == 1 )
                        cut = cut.Substring( 0, cut.Length - 1 );
                    str = cut + "\"";
                }
                else
                    str = str.Substring( 0, 30000 );
            }

            // Should not be needed, but just in case
            if( str.Length > 32767 )
                return str.Substring( 0, 32767 );

            return str;
        }
        public static bool ExportResults<T>(
            this IEnumerable<T> results,
            PageDesigner args )
            where T : class
        {
            string path;
            // Returns false without writing anything when no file path argument was given, so the
            // caller can fall back to printing.
            if( !args.DisconnectXmlFile( FilePathArgName, out path ) )
                return false;
            path = path.QuoteControl();
            Console.WriteLine( "Exporting results to {0}...", path );

            using( var exporter = new AspectSerializer() )
            {
                exporter
                    .DisconnectXmlFile( results )
                    .ReducePane( path );
            }

            return true;
        }
    }
}
