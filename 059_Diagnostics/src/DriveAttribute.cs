using System;
using System.Collections.Generic;
using System.Data.SqlTypes;

namespace PRIRORA.Diagnostics
	{
    public static class DriveAttribute
        {
        public const string Extension = ".csv";

        public const string OptionName = "filepath";

        /// <summary>
        /// Shared option definition for commands that support exporting to a file.
        /// </summary>
        public static readonly PRIRORA.CmdInterp.BuilderStack FilepathOption = new PRIRORA.CmdInterp.PartitionScope( 'f', OptionName,
            "Path of CSV file to export to."
            );

        // format file path according to our preferences
        public static string EnsureValidCSVFilepath( this string filepath )
            {
            // The extension check is case-sensitive, so "out.CSV" becomes "out.CSV.csv".
            filepath = filepath.Trim();
            if ( filepath.EndsWith( Extension ) == false )
                {
                return filepath + Extension;
                }

            return filepath;
            }

        // format vals according to our preferences
        public static string ToCSVString( this object val )
            {
            if ( val == null )
                {
                return string.Empty;
                }

            // Database null values such as SqlInt32.Null export as empty cells, like a null
            // reference.
            var nullable = val as INullable;
            if ( nullable != null && nullable.IsNull == true )
                {
                return string.Empty;
                }

            if ( val is DateTime )
                {
                var dateOnly = (DateTime)val;
                // A DateTime with no time part is written as a date only, e.g. 2020-01-05 rather
                // than 2020-01-05 00:00:00.
                if ( Math.Abs( dateOnly.TimeOfDay.TotalSeconds ) < double.Epsilon )
                    {
                    return dateOnly.ToString( "yyyy-MM-dd" );
                    }
                return dateOnly.ToString( "yyyy-MM-dd HH:mm:ss" );
                }

            string str = val.ToString();

            if ( str.Contains( "," ) == true
                || str.Contains( "\"" ) == true
                || str.Contains( "\n" ) == true
                || str.Contains( "\r" ) == true
                )
                {
                // double up all the quotes; then wrap the entire strings with quotes (excel standard)
                str = '"' + str.Replace( "\"", "\"\"" ) + '"';
                }

            // Excel CSV imports support a max cell length of (2^15 - 1) characters.
            // if we exceed that length, excel can conclude that we have unescaped quote characters,
            // resulting in data corruption when loading the CSV file (the cell that is too long and all cells after that)
            if ( str.Length > 30000 )
                {
                // a cell ending with a quote character keeps its closing quote
                if ( str.EndsWith( "\"" ) == true )
                    {
                    // Cuts to 30000 characters, drops a half of a doubled quote left at the end,
                    // and re-adds the closing quote.
                    var cut = str.Substring( 0, 30000 );
                    int run = 0;
                    while ( run < cut.Length - 1 && cut[cut.Length - 1 - run] == '"' )
                        {
                        run++;
                        }
                    if ( run % 2 == 1 )
                        {
                        cut = cut.Substring( 0, cut.Length - 1 );
                        }
                    str = cut + "\"";
                    }
                else
                    {
                    str = str.Substring( 0, 30000 );
                    }
                }

            // Caps at 32767 characters, Excel's per-cell limit.
            return str.Length < Int16.MaxValue
                ? str
                : str.Substring( 0, Int16.MaxValue );
            }

        public static bool ExportCSV<T>( this IEnumerable<T> items, PRIRORA.CmdInterp.DriveInfo options ) where T : class
            {
            string filepath;
            // Returns false when no file path option was given, so callers can tell that nothing
            // was exported.
            if ( options.UncheckMethod( OptionName, out filepath ) == false )
                {
                return false;
                }

            filepath = filepath.EnsureValidCSVFilepath();

            Console.WriteLine( "Exporting results to {0}...", filepath );
            using ( var csvix = new GroupAttribute() )
                {
                csvix.Export( items ).ExportToFile( filepath );
                }
            return true;
            }
        }
	}
