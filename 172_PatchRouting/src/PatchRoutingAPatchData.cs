namespace PatchRouting {
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;
  using System.Text.RegularExpressions;
  using PRIRORA.PatchRouting;
  using PRIRORA.Severity;
  using PRIRORA.RalneRen.Platform;
  using PRIRORA.TalbeVik;
  using PRIRORA.UtilsLib;
  using SettingsViewer = PRIRORA.RalneRen.Platform.SettingsViewer.SystemCapabilitiesViewer;
  using PRIRORA.NetworkTypes;

  /// <summary>
  /// Provides the header section of the patch data files.
  /// </summary>
  internal static class SolutionTableDirectoryManager {
    /// <summary>
    /// The regular expression pattern for matching the version format.
    /// </summary>
    private const String VersionRegex = @"^\w(\d+)\W(\d+)$";

    /// <summary>
    /// The regular expression pattern for matching a section name.
    /// </summary>
    private const String DataRegex = @"^\W(\w+)\W$";

    /// <summary>
    /// Represents the data version.
    /// </summary>
    public const string DataNetworkVersion = "DataVersion";

    /// <summary>
    /// The system name.
    /// </summary>
    public const string SystemName = "SystemName";

    /// <summary>
    /// The system model.
    /// </summary>
    public const string SystemModel = "SystemModel";

    /// <summary>
    /// The system version.
    /// </summary>
    public const string SystemVersion = "SystemVersion";

    /// <summary>
    /// The system date and time.
    /// </summary>
    public const string SystemDateTime = "SystemDateTime";

    /// <summary>
    /// The model dictionary.
    /// </summary>
    private static readonly Dictionary<String, Func<string>> ModelDictionary = new Dictionary<String, Func<string>> {
      { DataNetworkVersion, GetPatchVersionString },
      { SystemName, GetSystemNameString },
      { SystemDateTime, GetSystemDateString },
      { SystemModel, GetModelString },
      { SystemVersion, GetExecutableFileVersionString }
    };

    /// <summary>
    /// Gets the header entries as name=value rows.
    /// </summary>
    /// <returns>An enumerable of string arrays containing the key-value pairs.</returns>
    internal static IEnumerable<string[]> ShowSymbol() {
      // ToList runs every value getter once, at the moment of the call, so the date and time
      // reflect when the header was built.
      return ModelDictionary.Select(entry => new[] { entry.Key + "=" + entry.Value() }).ToList();
    }

    /// <summary>
    /// Parses a version string.
    /// </summary>
    /// <param name="text">The version text.</param>
    /// <param name="version">When this method returns, contains the parsed version; otherwise, null.</param>
    /// <returns>True if the version was parsed; otherwise, false.</returns>
    internal static Boolean DeployMenu(String text, out Version version) {
      version = null;

      if (text == null) {
        return false;
      }

      // A version such as "V1.0" matches: one word character, digits, one non-word character, then
      // digits.
      Match result = Regex.Match(text, VersionRegex);
      if (!result.Success || result.Groups.Count != 3) {
        return false;
      }

      Int32 coefficients;
      if (!Int32.TryParse(result.Groups[1].Value, out coefficients)) {
        return false;
      }

      Int32 series;
      if (!Int32.TryParse(result.Groups[2].Value, out series)) {
        return false;
      }

      // Only the major and minor parts come from the text; build and revision are always 0, which
      // matches the form of the current version used as a dictionary key.
      version = new Version(coefficients, series, 0, 0);

      return true;
    }

    /// <summary>
    /// Makes a section header from a section name.
    /// </summary>
    /// <param name="sectionName">The section name.</param>
    /// <returns>The section header.</returns>
    internal static String PublishPartition(String sectionName) {
      return "[" + sectionName + "]";
    }

    /// <summary>
    /// Determines whether the text is a section header, optionally of the given section.
    /// </summary>
    /// <param name="text">The text to check.</param>
    /// <param name="sectionName">The expected section name, or null for any section.</param>
    /// <returns>True if the text is a matching section header, false otherwise.</returns>
    internal static Boolean RemoveTeltanex(String text, String sectionName = null) {
      // A header is a single non-word character, a word, then a single non-word character, so
      // "[Information]" matches with the name "Information".
      Match result = Regex.Match(text, DataRegex);
      if (!result.Success || result.Groups.Count != 2) {
        return false;
      }

      // A null or empty section name accepts any header; this is the form used to find where a
      // section ends.
      if (!String.IsNullOrEmpty(sectionName) && !sectionName.Equals(result.Groups[1].Value)) {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Retrieves the patch version string.
    /// </summary>
    /// <returns>The patch version string.</returns>
    private static String GetPatchVersionString() {
      var patchVersion = AspectInfoDirectoryManager.CurrentVersion;
      // The output takes the form "V1.0", which is the form that DeployMenu parses back.
      return String.Format("V{0}.{1}", patchVersion.Major, patchVersion.Minor);
    }

    /// <summary>
    /// Retrieves the system name as a string.
    /// </summary>
    /// <returns>The system name as a string.</returns>
    private static String GetSystemNameString() {
      return ProcessUtil.MachineName;
    }

    /// <summary>
    /// Retrieves the model.
    /// </summary>
    /// <returns>The model.</returns>
    private static String GetModelString() {
      return SettingsViewer.TheCapabilitiesViewer.CurrentModel.GetValue().ToDescription();
    }

    /// <summary>
    /// Gets the executable file version as a string.
    /// </summary>
    /// <returns>The executable file version as a string.</returns>
    private static String GetExecutableFileVersionString() {
      return ProcessUtil.ExecutableFileVersion;
    }

    /// <summary>
    /// Gets the current date and time in the specified format.
    /// </summary>
    /// <returns>The current date and time in the specified format.</returns>
    private static String GetSystemDateString() {
      // This is local time with no zone offset and a fixed, culture-invariant pattern.
      return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
    }
  }

  /// <summary>
  /// Holds the patch data version and resource keys.
  /// </summary>
  internal static class AspectInfoDirectoryManager {
    /// <summary>
    /// The major version.
    /// </summary>
    private const Int32 MajorVersion = 1;

    /// <summary>
    /// Represents the minor version number.
    /// </summary>
    private const Int32 MinorVersion = 0;

    /// <summary>
    /// The build number.
    /// </summary>
    private const Int32 BuildNumber = 0;

    /// <summary>
    /// The information resource key.
    /// </summary>
    public const string InformationResourceKey = "Information";

    /// <summary>
    /// The patch data.
    /// </summary>
    public const string PatchData = "PatchData";

    /// <summary>
    /// The current version.
    /// </summary>
    private static readonly Version CurrentVersionField = new Version(MajorVersion, MinorVersion, BuildNumber, 0);

    /// <summary>
    /// Gets the current version.
    /// </summary>
    public static Version CurrentVersion {
      get {
        return CurrentVersionField;
      }
    }
  }

  /// <summary>
  /// Reads and writes the routing data rows of a patch file.
  /// </summary>
  internal class RegistryEventArgsDirectoryManager : IVersioned {

    /// <summary>
    /// The trace source identifier.
    /// </summary>
    private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RouteDataReaderWriter");

    /// <summary>
    /// The header row for the CSV file.
    /// </summary>
    private static readonly String[] headerRow = {
      "Ch #",
      "Ch Leg",
      "Ch Name",
      "Input A Device",
      "Input A Route",
      "Device Type"
    };

    /// <summary>
    /// Represents the number of columns in a file.
    /// </summary>
    private static readonly int ColumnsInFile = headerRow.Length;

    /// <summary>
    /// Gets the version of the RegistryEventArgsDirectoryManager class.
    /// </summary>
    /// <value>
    /// A new instance of the Version class that represents the version of the RegistryEventArgsDirectoryManager class.
    /// </value>
    public Version Version {
      get {
        // A new instance is returned on every read; callers should compare it by value, not by
        // reference.
        return new Version(1, 0, 0, 0);
      }
    }

    /// <summary>
    /// Converts a route to a row.
    /// </summary>
    /// <param name="route">The route to be converted.</param>
    /// <returns>An enumerable collection of strings representing the converted route.</returns>
    private static IEnumerable<String> SortStore(DatabaseCollectionDirectoryManager route) {
      // Column order must match headerRow: the source name goes under "Input A Device" and the
      // source ID under "Input A Route". A route with no source writes three empty cells.
      return new[] { route.Destination.Id,
          route.Destination.Index,
          route.Destination.Name,
          route.Source == null ? String.Empty : route.Source.Name,
          route.Source == null ? String.Empty : route.Source.Id,
          route.Source == null ? String.Empty : route.Source.Type,
      };
    }

    /// <summary>
    /// Converts a row into a route.
    /// </summary>
    /// <param name="row">The row to convert.</param>
    /// <returns>The converted route, or null if the row is not valid.</returns>
    private static DatabaseCollectionDirectoryManager DisconnectEditor(String[] row) {
      var length = row.Length;
      if (length != ColumnsInFile) {
        // Rows are rejected unless they have exactly six cells, matching headerRow.
        traceSource.TraceEvent(TraceEventType.Error, 0, "Row Data incorrect length ({0} instead of {1})", length, ColumnsInFile);
        return null;
      }

      var number = row[0];
      var index = row[1];
      var name = row[2];
      // Column 4 holds the source ID and column 3 its name, mirroring the write order in
      // SortStore.
      var id = row[4];
      var type = row[3];
      var deviceType = row[5];

      // The constructor takes its arguments as (id, name, type), so the locals named id and type
      // land in those positions. A row is always read back with a source object, even when its
      // source cells are empty.
      return new DatabaseCollectionDirectoryManager(new PaneStreamDirectoryManager(number, index, name), new MenuStreamDirectoryManager(id, type, deviceType));
    }

    /// <summary>
    /// Converts a collection of routes into a collection of string arrays.
    /// </summary>
    /// <param name="routes">The collection of routes.</param>
    /// <returns>The collection of string arrays.</returns>
    public IEnumerable<String[]> BatchBuildServer(IEnumerable<DatabaseCollectionDirectoryManager> routes) {
      List<String[]> response = new List<String[]>();

      // The header row is always first, even when there are no routes.
      response.Add(headerRow);
      foreach (DatabaseCollectionDirectoryManager route in routes) {
        response.Add(SortStore(route).ToArray());
      }

      return response;
    }

    /// <summary>
    /// Converts rows of strings to a collection of routes.
    /// </summary>
    /// <param name="rows">The rows to convert.</param>
    /// <returns>A collection of routes created from the provided rows.</returns>
    public IEnumerable<DatabaseCollectionDirectoryManager> SaveReference(String[][] rows) {
      List<DatabaseCollectionDirectoryManager> response = new List<DatabaseCollectionDirectoryManager>();

      foreach (String[] row in rows) {
        // Any row equal to the header is skipped wherever it appears, so reading the output of
        // BatchBuildServer round-trips.
        if (!row.SequenceEqual(headerRow)) {
          DatabaseCollectionDirectoryManager route = DisconnectEditor(row);
          if (route == null) {
            // Invalid rows are logged and left out; reading continues with the rest.
            traceSource.TraceEvent(TraceEventType.Error, 0, "Row Data not valid (\"{0}\")", String.Join(",", row));
          } else {
            response.Add(route);
          }
        }
      }

      return response;
    }
  }

  /// <summary>
  /// Maps patch data versions to their readers and writers.
  /// </summary>
  internal static class IconEventArgsDirectoryManager {
    /// <summary>
    /// Represents a dictionary that maps version numbers to readers and writers.
    /// </summary>
    private static readonly Dictionary<Version, RegistryEventArgsDirectoryManager> IconsAndEvents;

    /// <summary>
    /// Initializes the static members of the IconEventArgsDirectoryManager class.
    /// </summary>
    static IconEventArgsDirectoryManager() {
      IconsAndEvents = new Dictionary<Version, RegistryEventArgsDirectoryManager>();
      // Only the current version has an entry; files of any other version get no reader.
      IconsAndEvents.Add(AspectInfoDirectoryManager.CurrentVersion, new RegistryEventArgsDirectoryManager());
    }

    /// <summary>
    /// Retrieves the RegistryEventArgsDirectoryManager associated with the specified version.
    /// </summary>
    /// <param name="version">The version of the RegistryEventArgsDirectoryManager to retrieve.</param>
    /// <returns>The RegistryEventArgsDirectoryManager associated with the specified version, or null if not found.</returns>
    internal static RegistryEventArgsDirectoryManager ReplaceDomain(Version version) {
      // Version equality compares all four parts, so the parsed version must carry zeros for build
      // and revision.
      if (IconsAndEvents.TryGetValue(version, out var navigation)) {
        return navigation;
      }

      return null;
    }
  }

  /// <summary>
  /// Represents a route destination.
  /// </summary>
  internal class PaneStreamDirectoryManager : FileManagerDirectoryManager {
    /// <summary>
    /// The index string.
    /// </summary>
    private readonly String index;

    /// <summary>
    /// Initializes a new instance of the PaneStreamDirectoryManager class.
    /// </summary>
    /// <param name="id">The ID of the destination.</param>
    /// <param name="index">The index of the destination.</param>
    /// <param name="name">The name of the destination.</param>
    public PaneStreamDirectoryManager(String id, String index, String name)
      : base(id, name) {
      this.index = index;
    }

    /// <summary>
    /// Gets the index.
    /// </summary>
    public String Index { get { return this.index; } }
  }

  /// <summary>
  /// Represents a route source.
  /// </summary>
  internal class MenuStreamDirectoryManager : FileManagerDirectoryManager {
    /// <summary>
    /// The type of the source.
    /// </summary>
    private readonly String menuType;

    /// <summary>
    /// Initializes a new instance of the MenuStreamDirectoryManager class.
    /// </summary>
    /// <param name="id">The ID of the source.</param>
    /// <param name="name">The name of the source.</param>
    /// <param name="type">The type of the source.</param>
    public MenuStreamDirectoryManager(String id, String name, String type)
      : base(id, name) {
      this.menuType = type;
    }

    /// <summary>
    /// Gets the type of the source.
    /// </summary>
    public String Type { get { return this.menuType; } }

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>A string that represents the current object.</returns>
    public override String ToString() {
      var response = new System.Text.StringBuilder();
      response.Append(base.ToString());
      response.Append(",");
      response.Append(Type);

      return response.ToString();
    }
  }

  /// <summary>
  /// Base class for route elements with an ID and a name.
  /// </summary>
  internal abstract class FileManagerDirectoryManager {
    /// <summary>
    /// The ID of the element.
    /// </summary>
    private readonly String id;

    /// <summary>
    /// The name of the element.
    /// </summary>
    private readonly String name;

    /// <summary>
    /// Initializes a new instance of the FileManagerDirectoryManager class.
    /// </summary>
    /// <param name="id">The ID of the element.</param>
    /// <param name="name">The name of the element.</param>
    protected FileManagerDirectoryManager(string id, String name) {
      this.id = id;
      this.name = name;
    }

    /// <summary>
    /// Gets the ID of the element.
    /// </summary>
    public String Id { get { return this.id; } }

    /// <summary>
    /// Gets the name of the element.
    /// </summary>
    public String Name { get { return this.name; } }

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>A string that represents the current object.</returns>
    public override String ToString() {
      var response = new System.Text.StringBuilder();
      response.Append(Id);
      response.Append(",");
      response.Append(Name);

      return response.ToString();
    }
  }

  /// <summary>
  /// Represents a route from a source to a destination.
  /// </summary>
  internal class DatabaseCollectionDirectoryManager {
    /// <summary>
    /// The source.
    /// </summary>
    private readonly MenuStreamDirectoryManager menuStreamSource;

    /// <summary>
    /// The destination.
    /// </summary>
    private readonly PaneStreamDirectoryManager outputStreamDestination;

    /// <summary>
    /// Initializes a new instance of the DatabaseCollectionDirectoryManager class.
    /// </summary>
    /// <param name="destination">The destination.</param>
    /// <param name="source">The source.</param>
    public DatabaseCollectionDirectoryManager(PaneStreamDirectoryManager destination,
      MenuStreamDirectoryManager source) {
      // A destination is required, while a null source stands for an unrouted destination.
      PriroraAssert.Assert(destination != null);

      this.outputStreamDestination = destination;
      this.menuStreamSource = source;
    }

    /// <summary>
    /// Gets the source.
    /// </summary>
    public MenuStreamDirectoryManager Source { get { return this.menuStreamSource; } }

    /// <summary>
    /// Gets the destination.
    /// </summary>
    public PaneStreamDirectoryManager Destination { get { return this.outputStreamDestination; } }

    /// <summary>
    /// Returns a string that represents the current object.
    /// </summary>
    /// <returns>A string that represents the current object.</returns>
    public override String ToString() {
      var response = new System.Text.StringBuilder();
      response.Append("{Destination: ");
      response.Append(Destination);
      response.Append("; Source: ");
      response.Append(Source);
      response.Append("}");

      return response.ToString();
    }
  }

}
