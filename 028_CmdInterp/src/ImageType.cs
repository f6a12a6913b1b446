/*
 * Splits a command line into leading tokens and trailing options, then hands both lists and a
 * shared key/value dictionary to each resolver in turn. Parsing runs once, from the constructor,
 * and the instance is Valid only if no resolver rejects. The typed getters all read through
 * FreeClient and rewrap conversion errors as ApplicationException, while a missing key just
 * returns false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRIRORA.CmdInterp
{
	// =====================================================
	// An object that parses the argument list: normally the actual Commmandline seen on entry.
	// Rules: '-option' starts an option. The option text is anything up to the next option start.
	// Quoted text (single or double quotes) is kept together.
	// Tokens and options are passed to the resolvers for parsing/evaluation; whatever is left over is reported as ignored.
	//
	public class ImageType
	{
		/// <summary>
		/// Consulted in array order, and the first resolver that rejects stops the rest from
		/// running.
		/// </summary>
		private readonly XmlFileResolver[] resolvers;

		public bool Valid
		{
			get { return valid; }
			private set { valid = value; }
		}
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();
        private bool valid;

		// -----------------
		public ImageType(string commandLine, params XmlFileResolver[] resolvers)
		{
			this.resolvers = resolvers;
			// commandLine must not be null, since CopyMemory reads its Length straight away.
			CopyMemory(commandLine);
		}

		// -----------------
		public ImageType(params XmlFileResolver[] resolvers)
		{
			this.resolvers = resolvers;
			// When EditMenuItem() returns true, the empty line parsed here yields no tokens or
			// options; otherwise the trimmed UncheckPath() text is parsed.
			CopyMemory(PRIRORA.UtilsLib.Singleton<AspectService>.Instance.EditMenuItem() ? "" : PRIRORA.UtilsLib.Singleton<AspectService>.Instance.UncheckPath().Trim());
		}

		// -----------------
		public int ResolveCommand { get { return values.Count; } }

		/// <summary>
		/// Unlike FreeClient this does not check Valid, so it still answers after a rejected parse.
		/// </summary>
		public bool AddDrive(string key)
		{
			return values.ContainsKey(key);
		}
        //----------------------------------------
        public bool FreeClient(string key, out string value)
        {
            if (!Valid) throw new System.ApplicationException("User argument values are invalid");

            return values.TryGetValue(key, out value);
        }
        public bool CloseAction<TEnum>(string key, out TEnum value)
		{
			string text;
			if (FreeClient(key, out text))
			{
				try
				{
					// ignoreCase is true, so "red" matches a member named Red; ArgumentException
					// covers unknown names and OverflowException covers numbers outside the enum's
					// underlying type.
					value = (TEnum)System.Enum.Parse(typeof(TEnum), text, true);
					return true;
				}
				catch (System.ArgumentException e)
				{
					throw new System.ApplicationException(string.Format("Value recovered for '{0}' is not a valid {1}", key, typeof(TEnum)), e);
				}
				catch (System.OverflowException e)
				{
					throw new System.ApplicationException(string.Format("Value recovered for '{0}' is out of range", key), e);
				}
			}

			// Only an absent key lands here; a present but unparsable value throws instead.
			value = default(TEnum);
			return false;
		}

		// -----------------
		public bool Publish(string key, out double value)
		{
			string text;
			if (FreeClient(key, out text))
			{
				try
				{
					value = System.Convert.ToDouble(text);
					return true;
				}
				catch (System.FormatException e)
				{
					throw new System.ApplicationException(string.Format("Value recovered for '{0}' is not a valid double", key), e);
				}
				catch (System.OverflowException e)
				{
					throw new System.ApplicationException(string.Format("Value recovered for '{0}' is out of range", key), e);
				}
			}

			value = 0;
			return false;
		}

		// -----------------
		public bool ExtractNetwork(string key, out int value)
		{
			string text;
			if (FreeClient(key, out text))
			{
				try
				{
					// "2147483648" is reported as out of range, "12a" as invalid.
					value = System.Convert.ToInt32(text);
					return true;
				}
				catch (System.FormatException e)
				{
					throw new System.ApplicationException(string.Format("Value recovered for '{0}' is not a valid 32bit integer", key), e);
				}
				catch (System.OverflowException e)
				{
					throw new System.ApplicationException(string.Format("Value recovered for '{0}' is out of range of 32bit integer", key), e);
				}
			}

			value = 0;
			return false;
		}

		// -----------------
		public bool DisposeTemplate(string key, out uint value)
		{
			string text;
			if (FreeClient(key, out text))
			{
				try
				{
					// A negative text such as "-1" raises OverflowException here, not a format
					// error.
					value = System.Convert.ToUInt32(text);
					return true;
				}
				catch (System.FormatException e)
				{
					throw new System.ApplicationException(string.Format("Value recovered for '{0}' is not a valid 32bit unsigned integer", key), e);
				}
				catch (System.OverflowException e)
				{
					throw new System.ApplicationException(string.Format("Value recovered for '{0}' is out of range of 32bit unsigned integer", key), e);
				}
			}

			value = 0;
			return false;
		}

		// -----------------
		public bool RegisterToolbox(string key, out byte value)
		{
			string text;
			if (FreeClient(key, out text))
			{
				try
				{
					value = System.Convert.ToByte(text);
					return true;
				}
				catch (System.FormatException e)
				{
					throw new System.ApplicationException(string.Format("Value recovered for '{0}' is not a valid 8bit unsigned integer", key), e);
				}
				catch (System.OverflowException e)
				{
					throw new System.ApplicationException(string.Format("Value recovered for '{0}' is out of range of 8bit unsigned integer", key), e);
				}
			}

			value = 0;
			return false;
		}

		// -----------------
		public bool AddDisk(string key, out bool value)
		{
			string s;
			if (FreeClient(key, out s))
			{
				// Matching is exact and case-sensitive: "True" or "1" throws rather than being
				// accepted.
				if (s == "T" || s == "t" || s == "true")
				{
					value = true;
					return true;
				}
				else
				if (s == "F" || s == "f" || s == "false")
				{
					value = false;
					return true;
				}
				else throw new System.ApplicationException("Expected a Boolen value: t, f, true, false, that sort of thing");
			}

			value = false;
			return false;
		}

		// -----------------
		internal static IEnumerable<string> BuildGroup(string text, char separator)
		{
			// Splits text lazily on separator outside quotes and strips the quote characters, with
			// a closing quote ending the piece at once, untrimmed. With ' ', "a 'b c' d" gives
			// "a", "b c", "d". With '-', "-name 'a-b'" gives "name a-b".
			StringBuilder sb = new StringBuilder();

			bool quoteActive = false;
			char quoteChar = '\0';
			for (int ix = 0, end = text.Length; ix < end; ++ix)
			{
				char ch = text[ix];

				if ((ch == '\'' || ch == '"') && (quoteActive == false || quoteChar == ch))
				{
					if (quoteActive == true)
					{
						string copy = sb.ToString();
						yield return copy;
						sb.Clear();
						quoteActive = false;
					}
					else
					{
						quoteActive = true;
						quoteChar = ch;
					}
					continue;
				}

				if (ch == separator)
				{
					if (quoteActive == true)
						sb.Append(ch);
					else
					if (sb.Length > 0)
					{
						string copy = sb.ToString().Trim();
						sb.Clear();
						if (copy.Length > 0)
							yield return copy;
					}
				}
				else
					sb.Append(ch);
			}

			text = null; // Gc me please
			// Flushes the last piece, including text after an unterminated quote.
			if (sb.Length > 0)
			{
				string copy = sb.ToString().Trim();
				yield return copy;
			}
		}

		// -----------------
		private static int FindSwitchStart(string text)
		{
			// Returns the index of the first unquoted space followed by '-', or -1. In file.txt "a
			// -b" -v the quoted " -" is skipped and 15 is returned.
			var quote = '\0';
			for (var i = 0; i < text.Length; i++)
			{
				if (quote == '\0' && (text[i] == '"' || text[i] == '\'')) quote = text[i];
				else if (text[i] == quote) quote = '\0';
				else if (quote == '\0' && text[i] == ' ' && i + 1 < text.Length && text[i + 1] == '-') return i;
			}
			return -1;
		}

		private void CopyMemory(string commandLine)
		{
			var currentEventArgs = new BuilderEventArgs
			{
				owner = this,
				tokens = new List<string>(),
				switches = new List<string>()
			};

			// An empty line gets -1 (all tokens, none found); a line opening with '-' starts
			// options at 0; otherwise options start at the first unquoted " -", and -1 means no options at
			// all.
			int firstIx = 0 == commandLine.Length
				? -1
				: 0 == commandLine.Length || '-' != commandLine[0]
					? FindSwitchStart(commandLine)
					: 0;

			if (-1 == firstIx)
			{
				currentEventArgs.tokens = BuildGroup(commandLine, ' ').ToList();
			}
			else
			{
				string options = commandLine.Substring(firstIx).Trim();
				// Splitting on '-' drops the dashes and keeps each option's name and text
				// together: "-v -o out" gives "v" and "o out".
				currentEventArgs.switches = BuildGroup(options, '-').ToList();
				if (0 != firstIx)
				{
					string text = commandLine.Substring(0, firstIx).Trim();
					currentEventArgs.tokens = BuildGroup(text, ' ').ToList();
				}
			}

			// Any stops at the first rejection, leaving Valid false and printing nothing; with no
			// resolvers nothing rejects, so every token and option is reported as ignored.
			if (resolvers.Any(currentEventArgs.Rejects))
				return;

			// The lists are shared with the resolvers, so whatever they left in them is what gets
			// printed.
			currentEventArgs.tokens.ForEach(p => System.Console.WriteLine("Ignoring token \"{0}\"", p));
			currentEventArgs.switches.ForEach(p => System.Console.WriteLine("Ignoring switch(es) \"{0}\"", p));
			Valid = true;
		}

		private sealed class BuilderEventArgs
		{
			public List<string> tokens;
			public List<string> switches;
			public ImageType owner;

			/// <summary>
			/// Passes the owner's private dictionary so resolvers store values straight into it; a
			/// false return counts as rejection.
			/// </summary>
			internal bool Rejects(XmlFileResolver resolver)
			{
				return !resolver.ResolveCommand(tokens, switches, owner.values);
			}
		}
	}
}
