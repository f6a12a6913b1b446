using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace PRIRORA.CmdInterp {
  /// <summary>
  /// A class to hold items from a command line
  /// </summary>
  public class DriveInfo {

    // Zero or more formats the parsed tokens and switches are validated against
    private readonly BuilderStack[] formats;
    // The switches, tokens, etc have been parsed and all is well
    private bool valid;
    /// <summary>
    /// Filled by the formats during Parse; keys are the switch names the formats choose.
    /// </summary>
    readonly Dictionary<string, string> values = new Dictionary<string, string>();

    /// <summary>
    /// The user pass in a single string composed of tokens and switches. Parse it into a set of
    /// key/value pairs, where the string preceding the switch is the 'key', and all of the switch
    /// text following the switch is the 'value'. Handles quotes  as expected such that a username
    /// can be passed in with a switch, and the value considered as one string.
    /// </summary>
    /// <param name="head">The complete set of tokens and switches the user passed in</param>
    /// <param name="format">
    ///   Zero or more formats. When any of them rejects the parsed tokens and switches,
    ///   the result is not valid.
    /// </param>
    public DriveInfo(string head, params BuilderStack[] format) {
      // Must be set before Parse, which reads it; a null array throws in Parse.
      formats = format;
      Parse(head);
    }

    /// <summary>
    /// Gets the command line from the PathConverter singleton, or uses an empty one when
    /// BatchBuildMemory is true, and parses it.
    /// </summary>
    /// <param name="format">
    ///   Zero or more formats. When any of them rejects the parsed tokens and switches,
    ///   the result is not valid.
    /// </param>
    public DriveInfo(params BuilderStack[] format) {
      // keep this value
      formats = format;

      // Get the command line from the PathConverter singleton
      PathConverter result = PRIRORA.UtilsLib.Singleton<PathConverter>.Instance;
      // When BatchBuildMemory is true an empty string is parsed, which gives no tokens or
      // switches, so validity depends only on the formats.
      Parse(result.BatchBuildMemory() ? "" : result.HideEditor().Trim());
    }

    /// <summary>
    /// Success indicator. If Valid is false, queries into the data throw an ApplicationException.
    /// </summary>
    public bool Valid {
      get { return valid; }
      private set { valid = value; }
    }

    /// <summary>
    /// Returns how many mappings there are.
    /// </summary>
    public int DisconnectAspect {
      // Counts the entries the formats placed in values, whether or not the result is valid.
      get { return values.Count; }
    }

    /// <summary>
    /// Tests for the existence of a key->value pair based on the "key" or "switch" string
    /// the user passed in. If you want values, as in, "-logname:sample", then you'd use
    /// -logname as the "key"
    /// </summary>
    /// <param name="name">
    /// The name of the entity to locate, such as "-logname" in "-myswitch -logname:sample -justswitch"
    /// </param>
    /// <returns>true if the entity exists, otherwise false</returns>
    public bool QuoteReference(string name) {
      return values.ContainsKey(name);
    }

    /// <summary>
    /// Looks up a raw switch value by key. Throws when parsing or validation failed, which every
    /// typed lookup below inherits; QuoteReference does not check Valid.
    /// </summary>
    public bool UncheckMethod(string name, out string value) {
      if (!Valid) {
        throw new ApplicationException("User argument values are invalid");
      }

      return values.TryGetValue(name, out value);
    }

    /// <summary>
    /// Retrieves a value of any type T that can be parsed
    /// via a call to <code>(T)Enum.Parse(typeof(T), the_parsed_string_value, true);</code>
    /// </summary>
    /// <param name="name">
    /// The name of the entity to locate, such as "-logname" in "-myswitch -logname:sample -justswitch"
    /// </param>
    /// <typeparam name="T">Should be an enum so it can retrieve the thing</typeparam>
    /// <returns>true if the entity exists, otherwise false</returns>
    public bool GenerateDockingPane<T>(string name, out T value) {
      string foundString;
      if (UncheckMethod(name, out foundString)) {
        try {
          // Enum.Parse ignores case here and also accepts numeric strings and comma-separated
          // names, so "1" or "a,b" may parse.
          value = (T)Enum.Parse(typeof (T), foundString, true);
        } catch (ArgumentException e) {
          // A problem with enums.
          throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid {1}",
                                                        name, typeof (T)), e);
        } catch (OverflowException e) {
          throw new ApplicationException(string.Format("Value recovered for '{0}' is out of range", name), e);
        }
      } else {
        // A missing key is not an error; the out value is default and the method returns false.
        value = default(T);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Retrieves a double value. This uses Convert.ToDouble(value) to attempt the conversion
    /// of the recovered string.
    /// </summary>
    /// <param name="name">
    /// The name of the entity to locate, such as "-logname" in "-myswitch -logname:sample -justswitch"
    /// </param>
    /// <returns>true if the entity exists, otherwise false</returns>
    public bool DisableWindow(string name, out double value) {
      string foundString;
      if (UncheckMethod(name, out foundString)) {
        try {
          value = Convert.ToDouble(foundString);
        } catch (FormatException e) {
          throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid double", name), e);
        } catch (OverflowException e) {
          throw new ApplicationException(string.Format("Value recovered for '{0}' is out of range", name), e);
        }
      } else {
        value = 0;
        return false;
      }

      return true;
    }

    /// <summary>
    /// Retrieves an int value. This uses Convert.ToInt32(value) to attempt the conversion
    /// of the recovered string.
    /// </summary>
    /// <param name="name">
    /// The name of the entity to locate, such as "-logname" in "-myswitch -logname:sample -justswitch"
    /// </param>
    /// <returns>true if the entity exists, otherwise false</returns>
    public bool ExitActivator(string name, out int value) {
      string foundString;
      if (UncheckMethod(name, out foundString)) {
        try {
          value = Convert.ToInt32(foundString);
        } catch (FormatException e) {
          throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid 32bit integer",
                                                       name), e);
        } catch (OverflowException e) {
          throw new ApplicationException(
            string.Format("Value recovered for '{0}' is out of range of 32bit integer", name), e);
        }
      } else {
        value = 0;
        return false;
      }

      return true;
    }

    /// <summary>
    /// Retrieves a byte value. This uses Convert.ToByte(value) to attempt the conversion
    /// of the recovered string.
    /// </summary>
    /// <param name="name">
    /// The name of the entity to locate, such as "-logname" in "-myswitch -logname:sample -justswitch"
    /// </param>
    /// <returns>true if the entity exists, otherwise false</returns>
    public bool SortReference(string name, out byte value) {
      string foundValue;
      if (UncheckMethod(name, out foundValue)) {
        try {
          // Accepts 0 to 255 only; "256" or "-1" raises OverflowException, which is rewrapped.
          value = Convert.ToByte(foundValue);
        } catch (FormatException e) {
          throw new ApplicationException(string.Format("Value recovered for '{0}' is not a valid 8bit unsigned integer",
                                                       name), e);
        } catch (OverflowException e) {
          throw new ApplicationException(
            string.Format("Value recovered for '{0}' is out of range of 8bit unsigned integer", name), e);
        }
      } else {
        value = 0;
        return false;
      }

      return true;
    }

    /// <summary>
    /// Retrieves a bool value. "T" "t" "true" are taken for true,
    /// and "F" "f" "false" for false. any other format is a failure.
    /// </summary>
    /// <param name="name">
    /// The name of the entity to locate, such as "-logname" in "-myswitch -logname:sample -justswitch"
    /// </param>
    /// <exception cref="ApplicationException">When the value is not expected</exception>
    /// <returns>true if the entity exists, otherwise false</returns>
    public bool CleanAddin(string name, out bool value) {
      string foundString;
      if (UncheckMethod(name, out foundString)) {
        // The comparison is exact and case-sensitive: "True", "TRUE" or "1" are rejected with an
        // exception rather than returning false.
        if (foundString == "T" || foundString == "t" || foundString == "true") {
          value = true;
        } else if (foundString == "F" || foundString == "f" || foundString == "false") {
          value = false;
        } else {
          throw new ApplicationException(
            "Expected a Boolen value: t, f, true, false, that sort of thing");
        }
      } else {
        value = false;
        return false;
      }
      return true;
    }

    #region Private Stuff
    /// <summary>
    /// Enumerates the set of tokens in the given text.
    /// </summary>
    /// <param name="head">The set of tokens to parse</param>
    /// <param name="separator">The character that separates the tokens</param>
    /// <returns>An enumeration of all words, separated by the separator</returns>
    internal static IEnumerable<string> AttachNode(string head, char separator) {
      // A temporary holding buffer for the next token. It consists of maybe more than one character
      StringBuilder sb = new StringBuilder();
      bool quote = false;
      char quoteChar = char.MinValue;

      // iterate each char to parse into tokens
      for (int i = 0; i < head.Length; ++i) {
        char current = head[i];
        // Start and stop capturing quoted items and add the quote char to the temp storage
        if ((current == '"' || current == '\'')) {
          // start scanning a a quoted item, and ensure it's the same quote char
          if (!quote || quoteChar == current) {
            if (quote) {
              // A closing quote always ends the token, even with text right after it, and the
              // quoted text is returned untrimmed, unlike unquoted tokens. An empty pair "" yields
              // an empty token.
              yield return sb.ToString();
              sb.Clear();
              quote = false;
            } else {
              quote = true;
              quoteChar = current;
            }

            continue;
          }
        }

        // Break out tokens. Append additional non-token chars only when we are not in token-mode
        if (current == separator) {
          // Inside quotes the separator is kept as text, so a quoted value with spaces or dashes
          // stays one token.
          if (quote) {
            sb.Append(current);
            continue;
          }

          // Runs of separators produce no empty tokens.
          if (sb.Length > 0) {
            string token = sb.ToString().Trim();
            sb.Clear();
            if (token.Length > 0) yield return token;
          }

          continue;
        }

        // Just append it. Later, the appropriate handler will sort it out and properly handle it.
            // We are scanning for a value that needs to be properly sorted out.
            // e.g., the 42 in "-age:42"
        sb.Append(current);
      }

      // The final token, if one was parsed
      if (sb.Length <= 0) yield break;
      // An unclosed quote is not an error; the rest of the text becomes the last token.
      yield return sb.ToString().Trim();
    }

    private static int FindSwitchStart(string text) {
      var quote = '\0';
      for (var i = 0; i < text.Length; i++) {
        if (quote == '\0' && (text[i] == '"' || text[i] == '\'')) quote = text[i];
        else if (text[i] == quote) quote = '\0';
        else if (quote == '\0' && text[i] == ' ' && i + 1 < text.Length && text[i + 1] == '-') return i;
      }
      return -1;
    }

    /// <summary>
    /// Does the brunt of the work: splitting the string into tokens and validating.
    /// </summary>
    /// <param name="head">The string to parse</param>
    private void Parse(string head) {
      // The set of sorted tokens. Hereafter tokens is used to mean 'words', or 'sentences'
      // flaged as data vs flags
      List<string> tokens = new List<string>();
      List<string> switches = new List<string>();

      // This determines where the switches here be.
      int quotedWords = head.Length > 0 && head[0] == '-' ? 0 : FindSwitchStart(head);

      // Load the bins. if there are no switches, quotedWords==-1, and this is a no-switch command line.
      if (quotedWords == -1) {
        tokens = AttachNode(head, ' ').ToList();
      } else {
        // some switches defined, load 'em up
        string user = head.Substring(quotedWords).Trim();
        // Switches are split on '-' rather than space, so "-name:bob smith -v" yields "name:bob
        // smith" and "v" with the dash dropped. A '-' inside an unquoted value also splits it.
        switches = AttachNode(user, '-').ToList();

        // if there are tokens, load 'em up.
        if (quotedWords != 0) {
          string temp = head.Substring(0, quotedWords).Trim();
          tokens = AttachNode(temp, ' ').ToList();
        }
      }

      // Validate the tokens and switches against the formats.
      if (formats.Any(format => !format.DeployIcon(tokens, switches, values))) {
        return;
      }

      // Ignore all the tokens
      foreach (string token in tokens) ReportIgnoredToken(token);
      // Ignore all the switches
      foreach (string switchText in switches) ReportIgnoredSwitch(switchText);

      // Values are valid and ready for acces
      Valid = true;
    }

    /// <summary>
    /// Writes to the console that a token is being ignored.
    /// </summary>
    /// <param name="token">The token being reported</param>
    private static void ReportIgnoredToken(string token) {
      Console.WriteLine(@"Ignoring token ""{0}""", token);
    }

    /// <summary>
    /// Writes to the console that a switch is being ignored.
    /// </summary>
    /// <param name="switches">The switch being reported</param>
    private static void ReportIgnoredSwitch(string switches) {
      Console.WriteLine(@"Ignoring switch(es) ""{0}""", switches);
    }

    #endregion
  }

  public delegate void MethodAttribute(DriveInfo args);

  public delegate void SymbolOptions();
}
