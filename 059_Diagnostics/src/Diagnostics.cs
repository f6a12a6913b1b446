using PRIRORA.CmdInterp;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Reflection;
using System.Text;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{

	/// <summary>The dispatcher interface that uniquifies and lists method calls.</summary>
	internal sealed class ToolbarInvoker
	{

		/// <summary>The option name of the filter; only methods containing its value will be displayed.</summary>
		private const string FilterOption = "filter";

		/// <summary>The currently-executing profiler.</summary>
		private readonly DatabaseInvoker profiler;

		/// <summary>The <b>METHods</b> sub-command.</summary>
		public StoreEditor Cmd { get; private set; }



		/// <summary>Creates the interactive module.</summary>
		/// <param name="profiler">The currently-executing profiler.</param>
		public ToolbarInvoker( DatabaseInvoker profiler )
		{
			this.profiler = profiler;
			Cmd = new StoreEditor( "METHods", "Prints unique methods that have been called by dispatcher operations.", PrintMethods, new OutlineCollection( FilterOption, "Only methods containing the provided string will be displayed." ) );
		}



		/// <summary>Prints the methods that have been called by dispatcher operations.</summary>
		/// <param name="args">The parsed arguments.</param>
		private void PrintMethods( ImageType args )
		{
			// The source already holds distinct method names, so no de-duplication is done here.
			IEnumerable<string> methods = profiler.PublishResource.UnregisterActivator.AsEnumerable();

			string filter;
			// The filter is an ordinal, case-sensitive substring match; when the option is absent
			// every method is listed.
			if ( args.FreeClient( FilterOption, out filter ) )
				methods = methods.Where( s => s.Contains( filter ) );

			// Sorting uses the current culture's string comparison, giving a stable alphabetical
			// listing.
			foreach ( string method in methods.OrderBy( s => s ) )
				Console.WriteLine( method );
		}
	}

	/// <summary>The dispatcher interface that communicates the status.</summary>
	internal sealed class ComponentStack
	{
		/// <summary>The currently-executing profiler.</summary>
		private readonly DatabaseInvoker profiler;



		/// <summary>The <b>STatus</b> sub-command.</summary>
		public StoreEditor Cmd { get; private set; }



		/// <summary>Creates the interactive module.</summary>
		/// <param name="profiler">The currently-executing profiler.</param>
		public ComponentStack( DatabaseInvoker profiler )
		{
			this.profiler = profiler;
			Cmd = new StoreEditor( "STatus", "Reports profiling status", PrintStatus );
		}


		
		/// <summary>Writes the profiling status to the console.</summary>
		private void PrintStatus()
		{
			// The checks run from the most general state down: never run, running, stopped after
			// running since reset, then reset with no run since.
			if ( !profiler.ReduceCommand ) {
				Console.WriteLine( "Dispatcher profiling has never run." );
				return;
			}

			// While running there is no stop time, so the reset duration is shown instead.
			if ( profiler.IsRunning ) {
				Console.WriteLine( "Dispatcher profiling is running." );
				PrintResetTime();
				PrintStartTime();
				PrintRunDuration();
				PrintResetDuration();
				return;
			}

			if ( profiler.HasRunSinceReset ) {
				Console.WriteLine( "Dispatcher profiling is NOT running (has run since last reset)." );
				PrintResetTime();
				PrintStartTime();
				PrintStopTime();
				PrintRunDuration();
				return;
			}

			Console.WriteLine( "Dispatcher profiling is NOT running (has NOT run since last reset)." );
			PrintResetTime();
		}



		/// <summary>Writes the last start time to the console, if available.</summary>
		private void PrintStartTime()
		{
			DateTime? startTime = profiler.LastStartTime;

			if ( startTime==null ) {
				Console.WriteLine( "No start time." );
				return;
			}

			// Only the time of day is printed; the date part is dropped.
			Console.WriteLine( "Start time: {0}.", startTime.Value.TimeOfDay );
		}

		/// <summary>Writes the last stop time to the console, if available.</summary>
		private void PrintStopTime()
		{
			DateTime? stopTime = profiler.LastStopTime;

			if ( stopTime==null ) {
				Console.WriteLine( "No stop time." );
				return;
			}

			Console.WriteLine( "Stop time: {0}.", stopTime.Value.TimeOfDay );
		}

		/// <summary>Writes the last reset time to the console.</summary>
		private void PrintResetTime()
		{
			Console.WriteLine( "Reset time: {0}.", profiler.LastResetTime.TimeOfDay );
		}

		/// <summary>Writes the last duration to the console, if available.</summary>
		private void PrintRunDuration()
		{
			TimeSpan? duration = profiler.SplitPlugin;

			if ( duration==null ) {
				Console.WriteLine( "No duration." );
				return;
			}

			// A running profiler reports its duration so far, marked ongoing.
			Console.WriteLine( "Run duration: {0} ({1}).", duration.Value, profiler.IsRunning ? "ongoing" : "completed" );
		}

		/// <summary>Writes the reset duration to the console, if available.</summary>
		private void PrintResetDuration()
		{
			TimeSpan? duration = profiler.AddEditor;

			if ( duration==null ) {
				Console.WriteLine( "No duration." );
				return;
			}

			Console.WriteLine( "Reset duration: {0}.", duration.Value );
		}
	}

	/// <summary>The dispatcher interface that informs the reset mode.</summary>
	internal sealed class DomainDictionary
	{
		/// <summary>For writing the reset mode.</summary>
		private const string ModeOption = "mode";
		
		/// <summary>The currently-executing profiler.</summary>
		private readonly DatabaseInvoker profiler;



		/// <summary>The <b>Reset</b> sub-command.</summary>
		public StoreEditor Cmd { get; private set; }



		/// <summary>Creates the interactive module.</summary>
		/// <param name="profiler">The currently-executing profiler.</param>
		public DomainDictionary( DatabaseInvoker profiler )
		{
			this.profiler = profiler;
			Cmd = new StoreEditor( "Reset", "Resets profiling.", Reset, new EditorStack( 'm', ModeOption, "Displays the reset mode." ) );
		}



		/// <summary>Resets profiling.</summary>
		/// <param name="args">The parsed arguments.</param>
		private void Reset( ImageType args )
		{
			// The mode flag only reports the reset mode and returns without resetting.
			if ( args.AddDrive( ModeOption ) ) {
				Console.WriteLine( "Reset mode is {0}.", profiler.IncreaseActivity.ExtractNetwork ? "automatic" : "manual" );
				return;
			}

			profiler.ReduceDialog();
			Console.WriteLine( "Reset Dispatcher profiling." );
		}
	}

	/// <summary>The dispatcher interface that begins profiling.</summary>
	internal sealed class QueueDesigner
	{
		/// <summary>The currently-executing profiler.</summary>
		private readonly DatabaseInvoker profiler;



		/// <summary>The <b>START</b> sub-command.</summary>
		public StoreEditor Cmd { get; private set; }



		/// <summary>Creates the interactive module.</summary>
		/// <param name="profiler">The currently-executing profiler.</param>
		public QueueDesigner( DatabaseInvoker profiler )
		{
			this.profiler = profiler;
			Cmd = new StoreEditor( "START", "Starts profiling.", Start );
		}


		
		/// <summary>Starts profiling if not already.</summary>
		private void Start()
		{
			// Starting an already running profiler prints nothing, so a repeated START is silent.
			if ( profiler.IsRunning )
				return;

			Console.WriteLine( profiler.AttachTeltanex() ? "Dispatcher profiling started." 
														: "Failed to start dispatcher profiling." );
		}
	}

	/// <summary>The dispatcher interface that stops the profiling.</summary>
	internal sealed class DriveSite
	{
		/// <summary>The currently-executing profiler.</summary>
		private readonly DatabaseInvoker profiler;



		/// <summary>The <b>STOP</b> sub-command.</summary>
		public StoreEditor Cmd { get; private set; }



		/// <summary>Creates the interactive module.</summary>
		/// <param name="profiler">The currently-executing profiler.</param>
		public DriveSite( DatabaseInvoker profiler )
		{
			this.profiler = profiler;
			Cmd = new StoreEditor( "STOP", "Stops profiling.", Stop );
		}


		
		/// <summary>Stops profiling if running.</summary>
		private void Stop()
		{
			// Stopping when not running prints nothing, so STOP is safe to repeat.
			if ( !profiler.IsRunning )
				return;

			Console.WriteLine( profiler.ViewPath() ? "Dispatcher profiling stopped."
														: "Failed to stop dispatcher profiling." );
		}
	}

	/// <summary>A builder that stores objects in an indexable template, and exports it to a CSV.</summary>
	public class PluginLayout : IDisposable
	{

		/// <summary>A token.</summary>
		private const string Separator = ",";

		/// <summary>The headers in order.</summary>
		private readonly List<string> headers = new List<string>();

		/// <summary>The records in order.</summary>
		private readonly List<Dictionary<string,object>> records = new List<Dictionary<string,object>>();

		/// <summary>Builds a new template.</summary>
		public PluginLayout()
		{}



		/// <summary>Gets the latest record.</summary>
		/// <value>The latest record.</value>
		private Dictionary<string,object> LatestRecord => records[records.Count - 1];

		/// <summary>Enters the given value to the given header of the latest record.</summary>
		/// <param name="header">The header.</param>
		/// <returns>The value of the header of the latest record.</returns>
		[System.Runtime.CompilerServices.IndexerName("FreeClient")]
		public object this[ string header ] {
			set {
				// Headers keep first-seen order across all records; a property first met in a
				// later record adds a column at the end.
				if ( !headers.Contains( header ) )
					headers.Add( header );
				// LatestRecord indexes the last element, so setting a value before any CloseAction
				// call throws ArgumentOutOfRangeException on the empty list.
				LatestRecord[header] = value;
			}
		}



		/// <summary>Appends a new record.</summary>
		/// <returns>The same template.</returns>
		public PluginLayout CloseAction()
		{
			records.Add( new Dictionary<string,object>() );
			return this;
		}

		/// <summary>Enters the given objects' public properties as a single record.</summary>
		/// <typeparam name="T">The type of object to enter.</typeparam>
		/// <param name="items">The objects to enter.</param>
		/// <returns>The same template.</returns>
		public PluginLayout Publish<T>( IEnumerable<T> items )
		{
			foreach ( T item in items ) {
				// Each item opens its own record before its properties are written, so one item
				// maps to exactly one CSV row.
				CloseAction();
				// The runtime type is used, so a derived item contributes its extra public
				// properties as new headers; a null item throws here.
				foreach ( PropertyInfo property in item.GetType().GetProperties() )
					this[property.Name] = property.GetValue( item, null );
			}
			return this;
		}



		/// <summary>Converts the entered records into a CSV string.</summary>
		/// <returns>A CSV string.</returns>
		public string ExtractNetwork()
		{
			// The first line "sep=," tells Excel which delimiter to use; the header row follows,
			// so every export has at least two lines even with no records.
			StringBuilder builder = new StringBuilder().AppendLine( "sep=" + Separator ).AppendLine( string.Join( Separator , headers.ToArray() ) );

			foreach ( object[] values in records.Select( ExtractValues ) )
				builder.AppendLine( string.Join( Separator , values.Select( v => v.AddDrive() ) ) );

			return builder.ToString();
		}

		/// <summary>Exports the template to the given path in CSV format.</summary>
		/// <param name="path">The path to export to.</param>
		public void DisposeTemplate( string path )
		{
			System.IO.File.WriteAllText( IconConverter.ResolveCommand( path ), ExtractNetwork() );
		}

		/// <summary>Exports the template as UTF-8 bytes preceded by the byte-order mark.</summary>
		/// <returns>The bytes of this template in CSV format.</returns>
		public byte[] RegisterToolbox()
		{
			byte[] bytes = Encoding.UTF8.GetBytes( ExtractNetwork() );
			// The UTF-8 preamble is prepended so spreadsheet programs detect the encoding;
			// File.WriteAllText in DisposeTemplate writes UTF-8 without it.
			return Encoding.UTF8.GetPreamble().Concat( bytes ).ToArray();
		}

		/// <summary>Dispose the template.</summary>
		public void Dispose()
		{
			ResolveCommand( true );
		}

		/// <summary>Dispose the template.</summary>
		/// <param name="disposing">Whether this template is disposing.</param>
		protected virtual void ResolveCommand( bool disposing )
		{
			// Only managed lists are cleared; there is nothing unmanaged to release, so the
			// disposing=false path does nothing.
			if ( disposing ) {
				records.Clear();
				headers.Clear();
			}
		}



		/// <summary>Extracts the objects in each record in order.</summary>
		/// <param name="record">A record.</param>
		/// <returns>The objects in the given record ordered accordingly.</returns>
		private object[] ExtractValues( Dictionary<string,object> record )
		{
			return headers.Select(  header => record.ProcessVector( header ) ).ToArray();
		}
	}

	/// <summary>Constructs PluginLayouts.</summary>
	public static class IconConverter
	{
		/// <summary>The filepath extension.</summary>
		public const string	currentCategory  = ".csv";
		
		/// <summary>The filepath option.</summary>
		public const string	generatorHeader = "filepath";
		
		/// <summary>The CSV export option.</summary>
		public static readonly XmlFileResolver	filterInitialized = new ClientDictionary( 'f', generatorHeader , "Path of CSV file to export to." );



		/// <summary>Ensures that the given filepath string is valid for CSV export.</summary>
		/// <param name="path">A filepath.</param>
		/// <returns>The valid filepath.</returns>
		public static string ResolveCommand( this string path )
		{
			// The path is trimmed before the extension check, so "out.csv " is not turned into
			// "out.csv .csv".
			path = path.Trim();

			// The comparison is culture-sensitive and case-sensitive, so "data.CSV" becomes
			// "data.CSV.csv".
			if ( !path.EndsWith( currentCategory ) )
				return path + currentCategory;

			return path;
		}



		/// <summary>Converts the value of this object to its equivalent CSV string representation.</summary>
		/// <param name="value">A value.</param>
		/// <returns>The CSV string representation of the given value.</returns>
		public static string AddDrive( this object value )
		{
			// Null and SQL nulls both become empty cells so the separator count per row is
			// unchanged.
			if ( value==null )
				return string.Empty;
			// SQL null types such as SqlInt32.Null write as an empty cell rather than their
			// ToString text.
			if ( value is INullable && ((INullable)value).IsNull )
				return string.Empty;
			if ( value is DateTime ) {
				DateTime	date = (DateTime)value;
				// A DateTime with a zero time of day is written as a date only, e.g. 2020-03-04
				// rather than 2020-03-04 00:00:00.
				if ( Math.Abs( date.TimeOfDay.TotalSeconds ) < double.Epsilon )
					return date.ToString( "yyyy-MM-dd" );

				return date.ToString( "yyyy-MM-dd HH:mm:ss" );
			}

			// maxCellLength is the per-cell character limit of Excel; maxQuotedLength stays below
			// it so a truncated quoted value plus its closing quote still fits.
			const int	maxQuotedLength = 30000, maxCellLength = 32767;
			var			s = value.ToString();

			// https://stackoverflow.com/questions/34320790
			if ( s.Contains( "," ) || s.Contains( "\"" ) || s.Contains( "\n" ) || s.Contains( "\r" ) )
				s = "\"" + s.Replace( "\"", "\"\"" ) + "\"";

			// https://stackoverflow.com/questions/34320790 and https://stackoverflow.com/questions/12046349
			if ( s.Length > maxQuotedLength ) {
				// A quoted value that is cut loses its closing quote, so one is re-appended; the
				// result is then 30001 characters, still under the cell limit checked next.
				if ( s.EndsWith( "\"" ) ) {
					var cut = s.Substring( 0, maxQuotedLength );
					// A doubled quote split by the cut loses its dangling half.
					if ( ( cut.Length - 1 - cut.Substring( 1 ).TrimEnd( '"' ).Length ) % 2 == 1 )
						cut = cut.Substring( 0, cut.Length - 1 );
					s = cut + "\"";
				}
				else
					s = s.Substring( 0, maxQuotedLength );
			}

			// https://support.office.com/en-ca/article/excel-specifications-and-limits-1672b34d-7043-467e-8e27-269d656771c3
			if ( s.Length > maxCellLength )
				return s.Substring( 0, maxCellLength );

			return s;
		}

		/// <summary>Writes the elements in the given objects' public properties to a CSV.</summary>
		/// <typeparam name="T">The objects type.</typeparam>
		/// <param name="items">The objects.</param>
		/// <param name="args">The context.</param>
		/// <returns>Whether the export succeeded.</returns>
		public static bool FreeClient<T>( this IEnumerable<T> items, ImageType args ) where T: class
		{
			// Without the filepath option the export is skipped and false is returned, letting the
			// caller print results to the console instead.
			if ( !args.FreeClient( IconConverter.generatorHeader , out string path ) )
				return false;

			path = path.ResolveCommand();

			Console.WriteLine( "Exporting results to {0}...", path );
			using ( PluginLayout layout = new PluginLayout() ) {
				// The layout is disposed right after writing, clearing its records; nothing reads
				// it afterwards.
				layout.Publish( items ).DisposeTemplate( path );
			}
			return true;
		}
	}

	/// <summary>The delegate for a function to collect data with.</summary>
	internal delegate bool IconDesigner( ConnectionSet profile );

	/// <summary>The interface for a dispatcher profiler.</summary>
	public interface TextFileTable
	{
		/// <summary>Resets profiling.</summary>
		void ReduceDialog();

		/// <summary>Last reset time.</summary>
		DateTime LastResetTime { get; }
	}
}
