/*
 * Parses a command-line style string into named argument values and offers typed lookups on them.
 * ParseArguments splits the text into plain value tokens and switch tokens, then passes both lists
 * and the argValues dictionary to each parser in order. Only when every parser returns true are
 * leftover tokens printed as ignored and Valid set. Otherwise Valid stays false and each typed
 * getter throws, while a valid lookup of an absent name returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp
{
	public delegate void QueueOptions( ActivityContext args );

	public class ActivityContext
	{
		readonly DirectoryLayout[] parsers;
		/// <summary>
		/// Filled by the parsers during ParseArguments; this class never writes to it itself.
		/// </summary>
		readonly Dictionary<string, string> argValues = new Dictionary<string, string>();

		public ActivityContext( string args, params DirectoryLayout[] parsers )
		{
			this.parsers = parsers;
			ParseArguments( args );
		}
		public ActivityContext( params DirectoryLayout[] parsers )
		{
			this.parsers = parsers;
			// When CleanAssistant returns true the parsed text is empty, so no tokens reach the
			// parsers.
			ParseArguments( Singleton<CommandStream>.Instance.CleanAssistant() ? "" : Singleton<CommandStream>.Instance.BuildReference().Trim() );
		}

		bool isValid;
		public bool Valid
		{
			get { return isValid; }
			private set { isValid = value; }
		}

		/// <summary>
		/// This and CloneLine below read argValues without checking Valid, so they still answer
		/// after a failed parse.
		/// </summary>
		public int EnableToolbar { get { return argValues.Count; } }
		public bool CloneLine( string name ) => argValues.ContainsKey( name );
		public bool PublishTreeNode( string argName, out string value )
		{
			// Every typed getter goes through here, so all of them throw when parsing failed.
			if(!Valid)
				throw new ApplicationException( "User argument values are invalid" );
			return argValues.TryGetValue( argName, out value );
		}

		public bool PublishDialog<TEnum>( string argName, out TEnum result )
		{
			if(PublishTreeNode( argName, out string str ))
				try
				{
					// Case is ignored and Enum.Parse also accepts numeric strings; an unknown name
					// raises ArgumentException.
					result = (TEnum)Enum.Parse( typeof( TEnum ), str, true );
					return true;
				}
				catch(ArgumentException exc)
				{
					throw new ApplicationException( string.Format( "Value recovered for '{0}' is not a valid {1}", argName, typeof( TEnum ) ), exc );
				}
				catch(OverflowException exc)
				{
					throw new ApplicationException( string.Format( "Value recovered for '{0}' is out of range", argName ), exc );
				}
			result = default( TEnum );
			return false;
		}

		public bool BuildSymbol( string argName, out double value )
		{
			if(PublishTreeNode( argName, out string str ))
				try
				{
					value = Convert.ToDouble( str );
					return true;
				}
				catch(FormatException exc)
				{
					throw new ApplicationException( string.Format( "Value recovered for '{0}' is not a valid double", argName ), exc );
				}
				catch(OverflowException exc)
				{
					throw new ApplicationException( string.Format( "Value recovered for '{0}' is out of range", argName ), exc );
				}
			value = 0;
			return false;
		}

		public bool JoinSelection( string argName, out int value )
		{
			if(PublishTreeNode( argName, out string str ))
				try
				{
					value = Convert.ToInt32( str );
					return true;
				}
				catch(FormatException exc)
				{
					throw new ApplicationException( string.Format( "Value recovered for '{0}' is not a valid 32bit integer", argName ), exc );
				}
				catch(OverflowException exc)
				{
					throw new ApplicationException( string.Format( "Value recovered for '{0}' is out of range of 32bit integer", argName ), exc );
				}
			value = 0;
			return false;
		}

		public bool ReduceBuilder( string argName, out uint value )
		{
			if(PublishTreeNode( argName, out string str ))
				try
				{
					value = Convert.ToUInt32( str );
					return true;
				}
				catch(FormatException exc)
				{
					throw new ApplicationException( string.Format( "Value recovered for '{0}' is not a valid 32bit unsigned integer", argName ), exc );
				}
				catch(OverflowException exc)
				{
					throw new ApplicationException( string.Format( "Value recovered for '{0}' is out of range of 32bit unsigned integer", argName ), exc );
				}
			value = 0;
			return false;
		}

		public bool BuildAddin( string argName, out byte value )
		{
			if(PublishTreeNode( argName, out string str ))
				try
				{
					value = Convert.ToByte( str );
					return true;
				}
				catch(FormatException exc)
				{
					throw new ApplicationException( string.Format( "Value recovered for '{0}' is not a valid 8bit unsigned integer", argName ), exc );
				}
				catch(OverflowException exc)
				{
					throw new ApplicationException( string.Format( "Value recovered for '{0}' is out of range of 8bit unsigned integer", argName ), exc );
				}
			value = 0;
			return false;
		}

		public bool OrderOutline( string argName, out bool value )
		{
			if(PublishTreeNode( argName, out string str ))
			{
				// Only these exact spellings count; "True" or "TRUE" reach the throw below.
				if(str == "T" || str == "t" || str == "true")
				{
					value = true;
					return true;
				}
				if(str == "F" || str == "f" || str == "false")
				{
					value = false;
					return true;
				}
				throw new ApplicationException( "Expected a Boolen value: t, f, true, false, that sort of thing" );
			}
			value = false;
			return false;
		}

		/// <summary>
		/// Splits text on firstChar, treating a run between matching quotes as one token kept
		/// verbatim, separators included. For "a 'b c' d" with a space it yields "a", "b c", "d".
		/// Unquoted tokens are trimmed and empty ones skipped, but a quoted token is yielded
		/// untrimmed even when empty, and an unclosed quote leaves the rest as the final token.
		/// </summary>
		static internal IEnumerable<string> CopyStore( string str, char firstChar )
		{
			var tmp = new StringBuilder();
			bool double_in_progress = false;
			char quote_char = '\0';

			for(int i = 0; i < str.Length; i++)
			{
				char c = str[i];
				// A quote opens a run only when none is open and closes it only if it matches the
				// opener, so the other quote kind is kept as text inside.
				if((c == '"' || c == '\'') && (!double_in_progress || quote_char == c))
				{
					if(double_in_progress)
					{
						// Unquoted text before the opening quote is still in tmp, so ab"c d"
						// yields "abc d" as one token.
						yield return tmp.ToString();
						tmp.Clear();
						double_in_progress = false;
						continue;
					}
					double_in_progress = true;
					quote_char = c;
					continue;
				}
				// Because '-' is the separator for switches, an unquoted value like -5 splits off;
				// "-n '-5'" keeps it, yielding "n -5".
				if(c == firstChar)
				{
					if(double_in_progress)
					{
						tmp.Append( c );
						continue;
					}
					if(tmp.Length > 0)
					{
						string token = tmp.ToString().Trim();
						tmp.Clear();
						if(token.Length > 0)
							yield return token;
						continue;
					}
					continue;
				}
				tmp.Append( c );
			}

			if(tmp.Length > 0)
				yield return tmp.ToString().Trim();
		}

		/// <summary>
		/// Returns the index of the space before the first hyphen that follows a space outside
		/// quotes, or -1; "a-b" has no such point.
		/// </summary>
		private static int FindSwitchStart(string text)
		{
			var quote = '\0';
			for (var i = 0; i < text.Length; i++)
			{
				if (quote == '\0' && (text[i] == '"' || text[i] == '\'')) quote = text[i];
				else if (text[i] == quote) quote = '\0';
				else if (quote == '\0' && text[i] == ' ' && i + 1 < text.Length && text[i + 1] == '-') return i;
			}
			return -1;
		}

		void ParseArguments( string s )
		{
			var valueStrings = new List<string>();
			var switchStrings = new List<string>();

			// A switch section starts at a leading '-' or at the first unquoted " -". For example, "a b -x
			// 1 -y" gives values ["a","b"] and switches ["x 1","y"].
			int firstHyphenIndex = s.Length > 0 && s[0] == '-' ? 0 : FindSwitchStart(s);

			if(firstHyphenIndex == -1)
				valueStrings = CopyStore( s, ' ' ).ToList();
			else
			{
				string switchPart = s.Substring( firstHyphenIndex ).Trim();
				switchStrings = CopyStore( switchPart, '-' ).ToList();
				if(firstHyphenIndex != 0)
				{
					string valuePart = s.Substring( 0, firstHyphenIndex ).Trim();
					valueStrings = CopyStore( valuePart, ' ' ).ToList();
				}
			}

			// Any stops at the first parser that returns false, so later parsers never run and
			// Valid stays false.
			if(parsers.Any( x => !x.EnableToolbar( valueStrings, switchStrings, argValues ) ))
				return;

			// Whatever tokens the parsers left in the lists are reported, not treated as errors.
			valueStrings.ForEach( x => Console.WriteLine( "Ignoring token \"{0}\"", x ) );
			switchStrings.ForEach( x => Console.WriteLine( "Ignoring switch(es) \"{0}\"", x ) );
			Valid = true;
		}

	}
}
