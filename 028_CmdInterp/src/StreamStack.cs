namespace PRIRORA.CmdInterp
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using PRIRORA.UtilsLib;

  /// <summary>The cmd line options.</summary>
  public class StreamStack
  {
    /// <summary>The options definitions.</summary>
    private readonly LineInfo[] definitions;

    /// <summary>Whether or not the command line is valid.</summary>
    private bool valid;

    /// <summary>The parsed option values.</summary>
    private readonly Dictionary<string, string> values = new Dictionary<string, string>();

    /// <summary>
    /// Initialises a new instance of the <see cref="StreamStack"/> class.
    /// </summary>
    /// <param name="sessionPosition">The command line to process.</param>
    /// <param name="rootUri">An optional set of options.</param>
    public StreamStack(string sessionPosition, params LineInfo[] rootUri)
    {
      definitions = rootUri;
      Parse(sessionPosition);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="StreamStack"/> class.
    /// </summary>
    /// <param name="definitions">An optional set of options.</param>
    public StreamStack(params LineInfo[] definitions)
    {
      this.definitions = definitions;
      // Whether the process line is read or an empty string is used depends on FormatCondition; an
      // empty line yields no arguments or switches.
      Parse(Singleton<ResourceList>.Instance.FormatCondition() ? string.Empty : Singleton<ResourceList>.Instance.JoinServer().Trim());
    }

    /// <summary>
    /// Gets a value indicating whether or not the command line is valid.
    /// </summary>
    public bool Valid
    {
      get
      {
        return valid;
      }
      private set
      {
        valid = value;
      }
    }

    /// <summary>Gets the number of parameters.</summary>
    public int SearchMenuItem
    {
      // Counts stored option values, not raw tokens; ignored tokens are not included.
      get { return values.Count; }
    }

    /// <summary>The has.</summary>
    /// <param name="sessionPosition">The option.</param>
    /// <returns>The <see cref="bool"/>.</returns>
    public bool HideActivity(string sessionPosition)
    {
      return values.ContainsKey(sessionPosition);
    }

    /// <summary>The try get.</summary>
    /// <param name="sessionPosition">The option.</param>
    /// <param name="rootUri">The value.</param>
    /// <returns>The <see cref="bool"/>.</returns>
    public bool DetachPane(string sessionPosition, out string rootUri)
    {
      // Every typed lookup goes through here, so all of them throw when the line failed
      // validation, rather than returning false.
      if (!Valid)
      {
        throw new ApplicationException("User argument values are invalid");
      }

      return values.TryGetValue(sessionPosition, out rootUri);
    }

    /// <summary>The try get.</summary>
    /// <param name="a">The option.</param>
    /// <param name="rootUri">The value.</param>
    /// <typeparam name="sessionPosition">The enum argument value.</typeparam>
    /// <returns>The <see cref="bool"/>.</returns>
    /// <exception cref="ApplicationException">Value is not valid for the enum type.</exception>
    public bool ShowXmlFile<sessionPosition>(string a, out sessionPosition rootUri)
    {
      string argumentText;
      if (DetachPane(a, out argumentText))
      {
        try
        {
          // The enum name is matched ignoring case; a numeric string is also accepted by
          // Enum.Parse even when no member has that value.
          rootUri = (sessionPosition)Enum.Parse(typeof(sessionPosition), argumentText, true);
          return true;
        }
        catch (ArgumentException e)
        {
          throw new ApplicationException($"Value recovered for '{a}' is not a valid {typeof(sessionPosition)}", e);
        }
        catch (OverflowException e)
        {
          throw new ApplicationException($"Value recovered for '{a}' is out of range", e);
        }
      }

      // An absent option returns false with the default value; only a present but unparsable value
      // throws.
      rootUri = default(sessionPosition);
      return false;
    }

    /// <summary>The try get.</summary>
    /// <param name="sessionPosition">The option.</param>
    /// <param name="rootUri">The value.</param>
    /// <returns>The <see cref="bool"/>.</returns>
    /// <exception cref="ApplicationException">Value is not valid for a double.</exception>
    public bool ProcessTeltanex(string sessionPosition, out double rootUri)
    {
      string argumentText;
      if (DetachPane(sessionPosition, out argumentText))
      {
        try
        {
          // Convert uses the current culture, so the decimal separator accepted depends on the
          // machine settings.
          rootUri = Convert.ToDouble(argumentText);
          return true;
        }
        catch (FormatException e)
        {
          throw new ApplicationException($"Value recovered for '{sessionPosition}' is not a valid double", e);
        }
        catch (OverflowException e)
        {
          throw new ApplicationException($"Value recovered for '{sessionPosition}' is out of range", e);
        }
      }

      rootUri = 0.0;
      return false;
    }

    /// <summary>The try get.</summary>
    /// <param name="sessionPosition">The option.</param>
    /// <param name="rootUri">The value.</param>
    /// <returns>The <see cref="bool"/>.</returns>
    /// <exception cref="ApplicationException">Value is not valid for an integer.</exception>
    public bool RegisterMenu(string sessionPosition, out int rootUri)
    {
      string argumentText;
      if (DetachPane(sessionPosition, out argumentText))
      {
        try
        {
          rootUri = Convert.ToInt32(argumentText);
          return true;
        }
        catch (FormatException e)
        {
          throw new ApplicationException($"Value recovered for '{sessionPosition}' is not a valid 32bit integer", e);
        }
        catch (OverflowException e)
        {
          throw new ApplicationException($"Value recovered for '{sessionPosition}' is out of range of 32bit integer", e);
        }
      }

      rootUri = 0;
      return false;
    }

    /// <summary>The try get.</summary>
    /// <param name="sessionPosition">The option.</param>
    /// <param name="rootUri">The value.</param>
    /// <returns>The <see cref="bool"/>.</returns>
    /// <exception cref="ApplicationException">Value is not valid for an unsigned integer.</exception>
    public bool ToggleDevice(string sessionPosition, out uint rootUri)
    {
      string argumentText;
      if (DetachPane(sessionPosition, out argumentText))
      {
        try
        {
          rootUri = Convert.ToUInt32(argumentText);
          return true;
        }
        catch (FormatException e)
        {
          throw new ApplicationException($"Value recovered for '{sessionPosition}' is not a valid 32bit unsigned integer", e);
        }
        catch (OverflowException e)
        {
          throw new ApplicationException($"Value recovered for '{sessionPosition}' is out of range of 32bit unsigned integer", e);
        }
      }

      rootUri = 0;
      return false;
    }

    /// <summary>The try get.</summary>
    /// <param name="sessionPosition">The option.</param>
    /// <param name="rootUri">The value.</param>
    /// <returns>The <see cref="bool"/>.</returns>
    /// <exception cref="ApplicationException">Value is not valid for a byte.</exception>
    public bool AllocateCommand(string sessionPosition, out byte rootUri)
    {
      string argumentText;
      if (DetachPane(sessionPosition, out argumentText))
      {
        try
        {
          rootUri = Convert.ToByte(argumentText);
          return true;
        }
        catch (FormatException e)
        {
          throw new ApplicationException($"Value recovered for '{sessionPosition}' is not a valid 8bit unsigned integer", e);
        }
        catch (OverflowException e)
        {
          throw new ApplicationException($"Value recovered for '{sessionPosition}' is out of range of 8bit unsigned integer", e);
        }
      }

      rootUri = 0;
      return false;
    }

    /// <summary>The try get.</summary>
    /// <param name="sessionPosition">The option.</param>
    /// <param name="value">The value.</param>
    /// <returns>The <see cref="bool"/>.</returns>
    /// <exception cref="ApplicationException">Value is not valid for a bool.</exception>
    public bool PrintGroup(string sessionPosition, out bool value)
    {
      string argumentText;
      if (DetachPane(sessionPosition, out argumentText))
      {
        // Only these exact spellings are accepted; "TRUE", "True" or "1" throw rather than
        // returning false.
        if (argumentText == "T" || argumentText == "t" || argumentText == "true")
        {
          value = true;
          return true;
        }

        if (argumentText == "F" || argumentText == "f" || argumentText == "false")
        {
          value = false;
          return true;
        }

        throw new ApplicationException("Expected a Boolen value: t, f, true, false, that sort of thing");
      }

      value = false;
      return false;
    }

    /// <summary>The split.</summary>
    /// <param name="argument">The argumentText.</param>
    /// <param name="delimeter">The delimeter.</param>
    /// <returns>The <see cref="IEnumerable{T}"/>.</returns>
    internal static IEnumerable<string> LoadClient(string argument, char delimeter)
    {
      var quote = '\0';
      var sb = new StringBuilder();
      var inQuotes = false;

      for (var i = 0; i < argument.Length; ++i)
      {
        var c = argument[i];

        switch (c)
        {
          // if the quote is not active and we have one then we start quoting
          // else if it is as per start then lets end quoting
          // otherwise the quote character is kept as text
          case var expression when (expression == '"' || expression == '\''):
          {
            if (!inQuotes || (quote == c))
            {
              if (inQuotes)
              {
                // A closing quote ends the token at once, even when it is empty and without
                // trimming, so quoted spaces survive. An empty pair "" still yields an empty
                // token.
                yield return sb.ToString();
                sb.Clear();
                inQuotes = false;
                continue;
              }

              inQuotes = true;
              quote = c;
              continue;
            }

            // A quote of the other kind falls through to the delimiter check below and is appended
            // as text.
            break;
          }
        }

        // if we got our delimeter, then we have matched the delemeted
        if (c == delimeter)
        {
          if (inQuotes)
          {
            sb.Append(c);
            continue;
          }

          // Consecutive delimiters produce nothing, since an empty buffer is not yielded; the
          // delimiter itself is then dropped.
          if (sb.Length > 0)
          {
            var token = sb.ToString().Trim();
            sb.Clear();
            if (token.Length > 0)
            {
              yield return token;
            }

            continue;
          }
        }
        else
        {
          // anything else just gets appended to the current buffer
          sb.Append(c);
        }
      }

      // Text after the last delimiter forms the final token; an unclosed quote still yields its
      // collected text.
      if (sb.Length > 0)
      {
        yield return sb.ToString().Trim();
      }
    }

    /// <summary>
    /// The index of the first " -" outside quotes, or -1.
    /// </summary>
    private static int FindUnquotedSwitch(string commandLine)
    {
      bool inQuotes = false;
      char quote = '\0';
      for (int i = 0; i < commandLine.Length; i++)
      {
        char c = commandLine[i];
        if ((c == '"' || c == '\'') && (!inQuotes || quote == c))
        {
          inQuotes = !inQuotes;
          quote = c;
        }
        else if (!inQuotes && c == ' ' && i + 1 < commandLine.Length && commandLine[i + 1] == '-')
        {
          return i;
        }
      }

      return -1;
    }

    /// <summary>
    /// Convert the option into something we can pass off with confidence.
    /// </summary>
    /// <param name="commandLine">The command line parameters in string form as a single string.</param>
    private void Parse(string commandLine)
    {
      int switchStart;
      DefinitionMatcher matcher;

      matcher = new DefinitionMatcher();
      matcher.owner = this;
      matcher.arguments = new List<string>();
      matcher.switches = new List<string>();

      // When the line does not open with '-', switches start at the first unquoted " -"; tokens before it
      // are loose arguments. Example: "a b -x 1" gives switchStart 3, arguments "a","b" and switch
      // text "-x 1". A '-' inside a token, as in "a-b", does not start switches.
      switchStart = (commandLine.Length <= 0 || commandLine[0] != '-')
        ? FindUnquotedSwitch(commandLine)
        : 0;

      if (switchStart == -1)
      {
        matcher.arguments = LoadClient(commandLine, ' ').ToList();
      }
      else
      {
        var rootSwitches = commandLine.Substring(switchStart).Trim();
        // Switches are split on '-' rather than space, so each item holds a switch name with its
        // value, e.g. "-x 1 -y" yields "x 1" and "y". A value that itself contains '-' is split
        // unless quoted.
        matcher.switches = LoadClient(rootSwitches, '-').ToList();

        if (switchStart != 0)
        {
          var argumentSpace = commandLine.Substring(0, switchStart).Trim();
          matcher.arguments = LoadClient(argumentSpace, ' ').ToList();
        }
      }

      // Every definition is consulted until one rejects; any rejection leaves Valid false and
      // skips the ignore reports, so typed lookups then throw.
      if (definitions.Any(matcher.Rejects))
      {
        return;
      }

      // Definitions are given the lists and are expected to remove what they consume, so whatever
      // remains here is reported as ignored.
      matcher.arguments.ForEach(IgnoreToken);
      matcher.switches.ForEach(IgnoreSwitch);
      // Valid is set only after all definitions accept; an empty definitions array accepts any
      // line.
      Valid = true;
    }

    /// <summary>Reports a token that is ignored.</summary>
    /// <param name="token">The argument.</param>
    private static void IgnoreToken(string token)
    {
      Console.WriteLine(@"Ignoring token ""{0}""", token);
    }

    /// <summary>Reports a switch that is ignored.</summary>
    /// <param name="option">The options.</param>
    private static void IgnoreSwitch(string option)
    {
      Console.WriteLine(@"Ignoring switch(es) ""{0}""", option);
    }

    /// <summary>
    /// Checks each option definition against the split command line.
    /// </summary>
    private sealed class DefinitionMatcher
    {
      public List<string> arguments;
      public List<string> switches;
      public StreamStack owner;

      /// <summary>
      /// Returns true when the definition fails to register, making it usable directly as the Any
      /// predicate.
      /// </summary>
      public bool Rejects(LineInfo definition)
      {
        return !definition.RegisterPath(arguments, switches, owner.values);
      }
    }
  }
}
