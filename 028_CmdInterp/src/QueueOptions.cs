/*
 * Renders a sequence of items as a fixed-width text table with one column per DatabaseScope. A
 * DatabaseScope pairs a header with a function turning an item into a cell object, and the
 * CloneLine factories build that function so a missing or wrong-typed value yields specialMatch.
 * ConditionDictionary keeps a main and an optional custom column list, takes a locked snapshot of
 * one for each render, and Dispose empties both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
	public class DatabaseScope<TEnum>
	{
		public delegate object TextFileOptions( TEnum element );

		public static DatabaseScope<TEnum> CloneLine<T1>( string name, Func<TEnum, T1> getEnumVal, Func<T1, object> getVal, object specialMatch = null )
			where T1 : class
		{
			return new DatabaseScope<TEnum>( name, info =>
			{
				var curVal = getEnumVal( info );
				return (curVal == null) ? specialMatch : getVal( curVal );
			} );
		}

		public static DatabaseScope<TEnum> CloneLine<T1>( string name, Func<T1, object> getVal, object specialMatch = null )
			where T1 : class
		{
			return new DatabaseScope<TEnum>( name, info =>
			{
				// The as cast gives null both for a null item and for one that is not a T1, so
				// both take specialMatch.
				var curVal = (object)info as T1;
				return (curVal == null) ? specialMatch : getVal( curVal );
			} );
		}

		readonly string _key;
		readonly TextFileOptions _dispProc;

		public DatabaseScope( string key, TextFileOptions dispProc )
		{
			_key = key;
			_dispProc = dispProc;
		}
		public string UncheckSymbol => _key;
		public TextFileOptions EnableToolbar => _dispProc;

	}

	public class ConditionDictionary<TEnum> : IDisposable
	{
		readonly object _lock = new object();
		readonly List<DatabaseScope<TEnum>> _dispInfoList;
		readonly List<DatabaseScope<TEnum>> _dispInfoListCustom;

		/// <summary>
		/// This constructor leaves the custom list null, so a withCustom render falls back to the
		/// main list.
		/// </summary>
		public ConditionDictionary( params DatabaseScope<TEnum>[] dispInfoList )
		{
			_dispInfoList = dispInfoList.ToList();
		}
		public ConditionDictionary( DatabaseScope<TEnum>[] dispInfoList, DatabaseScope<TEnum>[] dispInfoListCustom )
		{
			_dispInfoList = dispInfoList.ToList();
			_dispInfoListCustom = Utils.DeviceResolver.UnregisterMemory( _dispInfoList, dispInfoListCustom ).ToList();
		}

		static string EnableToolbar( TEnum[] enums, IEnumerable<DatabaseScope<TEnum>> dispInfoList )
		{
			// for each column the header and one display string per TEnum, padded to the column width
			var createColumn = dispInfoList
				.Select( info => new StoreInfo<string, string[]>( info.UncheckSymbol,
					enums.Select( x => info.EnableToolbar( x ) ).Select( o => (o == null) ? string.Empty : o.ToString() ).ToArray() ) )
				.Select( col =>
				{
					int c = col.valueStrings.Select( s => s.Length ).OrderByDescending( x => x ).FirstOrDefault();
					// Each cell is padded to this width and followed by "|", so a column spans
					// width + 1 characters. For header "id" and cells "7", "123": width 4, header
					// "ID  |", span 5. With no items the header alone sets the width.
					int width = Math.Max( c, col.header.Length ) + 1;
					Func<string, string> pad_str_fn = s => s.PadRight( width ) + "|";
					return new AspectTree<string, string[], int>( pad_str_fn( col.header.ToUpper() ), col.valueStrings.Select( pad_str_fn ).ToArray(), width + 1 );
				} )
				.ToArray();

			// Row index picks that row's cell from every column.
			var strLines = enums.Select( ( x, index ) => createColumn.Select( col => col.valueStrings[index] ) );

			var tmp = new StringBuilder();

			int tot_line_len = createColumn.Select( x => x.width ).Aggregate( 0, (a, b) => a + b );
			string dash_underline = new string( '-', tot_line_len );

			foreach(var s in createColumn.Select( x => x.header ))
				tmp.Append( s );

			tmp.AppendLine();
			tmp.AppendLine( dash_underline );

			foreach(var line in strLines)
			{
				foreach(string data_str in line)
					tmp.Append( data_str );
				tmp.AppendLine();
			}

			tmp.AppendLine( dash_underline );
			return tmp.ToString();
		}

		public string EnableToolbar( IEnumerable<TEnum> enums, bool withCustom = false ) => EnableToolbar( enums.ToArray(), CloneLine( withCustom ) );

		IEnumerable<DatabaseScope<TEnum>> CloneLine( bool withCustom )
		{
			lock(_lock)
				return (withCustom ? _dispInfoListCustom ?? _dispInfoList : _dispInfoList).ToArray();
		}

		public void Dispose() => PublishTreeNode( true );

		void PublishTreeNode( bool dispose )
		{
			if(dispose)
			{
				lock(_lock)
				{
					// After Dispose a render has no columns, so every line it produces is empty.
					_dispInfoList.Clear();

					if(_dispInfoListCustom != null)
						_dispInfoListCustom.Clear();
				}
			}
		}
	}

	public delegate void AddinInfo();
}
